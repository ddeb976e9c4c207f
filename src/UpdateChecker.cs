using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace RetroInstantMessenger
{
	public static class UpdateChecker
	{
		/// <summary>
		/// RETROIM_UPDATE_URL overrides the server base. Both endpoint URLs are built from it once,
		/// at type initialization, so later changes to the variable have no effect.
		/// </summary>
		private static readonly string UPDATE_SERVER_URL = Environment.GetEnvironmentVariable("RETROIM_UPDATE_URL") ?? "https://updates.example";
		private static readonly string VERSION_CHECK_URL = UPDATE_SERVER_URL + "/api/latest-version.json";
		private static readonly string DOWNLOAD_URL = UPDATE_SERVER_URL + "/download/RetroIM.msi";

		public class UpdateInfo
		{
			public string Version { get; set; }
			public string DownloadUrl { get; set; }
			public string ReleaseNotes { get; set; }
			public bool IsUpdateAvailable { get; set; }
		}

		/// <summary>
		/// Checks for updates from backend server
		/// </summary>
		/// <returns>Update information or null if check fails</returns>
		public static async Task<UpdateInfo?> CheckForUpdatesAsync()
		{
			try
			{
				// Uses a 10-second limit. Timeouts, network errors and non-success status codes
				// all throw and end as a null result.
				using var client = new HttpClient();
				client.Timeout = TimeSpan.FromSeconds(10);
				client.DefaultRequestHeaders.Add("User-Agent", $"RetroIM/{AppVersion.FullVersion}");

				var response = await client.GetStringAsync(VERSION_CHECK_URL);
                return ParseBackendResponse(response);
            }
			catch (Exception ex)
			{
				System.Console.WriteLine($"Update check failed: {ex.Message}");
				return null;
			}
		}

		/// <summary>
		/// Parses backend response to extract version and release notes
		/// </summary>
		private static UpdateInfo? ParseBackendResponse(string jsonResponse)
		{
            try
            {
                using var doc = JsonDocument.Parse(jsonResponse);
                var root = doc.RootElement;
                
                // "version" is required, and a missing property throws so the method returns null.
                // "release_notes" is optional and defaults to "".
                var version = root.GetProperty("version").GetString();
                var releaseNotes = root.TryGetProperty("release_notes", out var notesElement) 
                    ? notesElement.GetString() : "";

                // DownloadUrl is always the fixed DOWNLOAD_URL, never a value from the response.
                return new UpdateInfo
                {
                    Version = version,
                    DownloadUrl = DOWNLOAD_URL,
                    ReleaseNotes = releaseNotes,
                    IsUpdateAvailable = IsNewerVersion(version)
                };
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Failed to parse backend response: {ex.Message}");
                return null;
            }
		}

		/// <summary>
		/// Compares version strings to determine if update is available
		/// </summary>
		private static bool IsNewerVersion(string remoteVersion)
		{
			try
			{
				// Version compares numerically, so "1.2.10" is newer than "1.2.9". If either
				// string cannot be parsed, no update is offered.
				var current = new Version(AppVersion.FullVersion);
				var remote = new Version(remoteVersion);
				return remote > current;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine($"Version comparison failed: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Downloads update installer and launches it
		/// </summary>
		public static async Task<bool> StartUpdateAsync(string downloadUrl)
		{
			try
			{
				var tempPath = Path.GetTempPath();
				// A fixed file name is used, and File.Create overwrites any earlier download.
				var installerPath = Path.Combine(tempPath, "RetroIM_Update.msi");

				using var client = new HttpClient();
				client.Timeout = TimeSpan.FromMinutes(5); // 5 minute timeout for download

				var response = await client.GetAsync(downloadUrl);
				response.EnsureSuccessStatusCode();

				// The stream is closed before the updater starts, so the installer file is
				// complete and no longer held open.
				using (var fileStream = File.Create(installerPath))
				{
					await response.Content.CopyToAsync(fileStream);
				}

				// Find updater executable
				var updaterPath = FindUpdaterExecutable();
				// The downloaded installer stays in the temp folder when no updater is found.
				if (string.IsNullOrEmpty(updaterPath))
				{
					System.Console.WriteLine("Updater executable not found in installation directory");
					return false;
				}

				// The installer path is quoted because the temp directory may contain spaces.
				var updaterStartInfo = new System.Diagnostics.ProcessStartInfo
				{
					FileName = updaterPath,
					Arguments = $"\"{installerPath}\"",
					UseShellExecute = false,
					CreateNoWindow = false,
					WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
				};

				System.Diagnostics.Process.Start(updaterStartInfo);
				return true;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine($"Update download failed: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Find the updater executable in the application directory or a standard install location
		/// </summary>
		/// <returns>The full path to the updater executable, or null if not found</returns>
		private static string? FindUpdaterExecutable()
		{
			// Search order is the folder of the executing assembly first, then the two Program
			// Files paths. Returns null when none exists or on any error.
			try
			{
				// Get the directory of the currently running executable
				var currentDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
				if (string.IsNullOrEmpty(currentDir))
				{
					System.Console.WriteLine("Could not determine application directory");
					return null;
				}

				// Look for the updater in the same directory
				var updaterPath = Path.Combine(currentDir, "RetroIM_Updater.exe");
				
				if (File.Exists(updaterPath))
				{
					System.Console.WriteLine($"Found updater executable at: {updaterPath}");
					return updaterPath;
				}

				// If not found in the same directory, try some common fallback locations
				var fallbackPaths = new[]
				{
					@"C:\Program Files\RetroIM\RetroIM_Updater.exe",
					@"C:\Program Files (x86)\RetroIM\RetroIM_Updater.exe"
				};

				foreach (var fallbackPath in fallbackPaths)
				{
					if (File.Exists(fallbackPath))
					{
						System.Console.WriteLine($"Found updater executable at fallback location: {fallbackPath}");
						return fallbackPath;
					}
				}

				System.Console.WriteLine("Updater executable not found in any expected location");
				return null;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine($"Error finding updater executable: {ex.Message}");
				return null;
			}
		}
	}
}
