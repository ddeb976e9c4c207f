/*
 * Runs the messenger as a single WinForms process, using a named mutex so a second launch shows a
 * notice and exits. Once it owns the mutex, it installs handlers for UI-thread and background
 * exceptions. It starts an update check on the thread pool, initializes chat history and runs
 * LoginForm until the message loop ends. The finally block then disconnects WebSocketManager
 * synchronously and releases the mutex. Every step writes a line to a debug log under local
 * application data.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace RetroInstantMessenger
{
    internal static class Program
    {
        // ── Diagnostics ─────────────────────────────────────────────────────────
        private static readonly string LogDir =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                         "RetroInstantMessenger", "logs");

        /// <summary>
        /// Every Log call, from any thread, appends to this one file.
        /// </summary>
        private static readonly string LogFile = Path.Combine(LogDir, "debug.log");

        /// <summary>
        /// Held in a static field so the owned mutex stays referenced for the whole run.
        /// </summary>
        private static Mutex? singleInstanceMutex = null;
        /// <summary>
        /// The "Global\" prefix puts the name in the machine-wide namespace, so an instance running
        /// in another Windows session also counts.
        /// </summary>
        private const string MutexName = "Global\\RetroInstantMessenger_SingleInstance";

        [STAThread]
        private static void Main()
        {
            // Ensure log dir exists before any Log calls
            try { Directory.CreateDirectory(LogDir); } catch { /* non‑fatal */ }

            // Check for existing instance
            singleInstanceMutex = new Mutex(true, MutexName, out bool createdNew);
            // A false createdNew means another process already holds the name. Returning here also
            // skips the try/finally, so this instance neither disconnects nor releases anything.
            if (!createdNew)
            {
                Log("Another instance is already running. Exiting.");
                MessageBox.Show("Retro Instant Messenger is already running.", 
                    "Application Already Running", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Information);
                return;
            }

            // Catch‑all handlers for UI + background threads
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // UI-thread exceptions come here because of the CatchException mode set just before,
            // which must happen before any form is created.
            Application.ThreadException += OnThreadException;
            // Exceptions from non-UI threads land here, and the process may still terminate
            // afterwards.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            Log("=== App starting (.NET 9) ===");

            try
            {
                /* ❶ Prepare WinForms rendering pipeline */
                ApplicationConfiguration.Initialize();          // DPI, visual styles, etc.

                /* ❷ Kick off version check in background (non‑blocking). */
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        var updateInfo = await UpdateChecker.CheckForUpdatesAsync();
                        // Comparing with true treats a null result the same as no update.
                        if (updateInfo?.IsUpdateAvailable == true)
                        {
                            // Set from a thread-pool thread, so forms that read it before the
                            // check finishes see no update.
                            Globals.AvailableUpdate = updateInfo;
                            Log($"Update available: {updateInfo.Version}");
                        }
                        else
                        {
                            Log("No updates available");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log($"Update check error: {ex.Message}");
                    }
                });

                /* ❸ Initialize chat history data */
                ChatHistoryManager.Initialize();

                /* ❹ Show main form (LoginForm). */
                Application.Run(new LoginForm());
            }
            catch (Exception ex)
            {
                Log($"Fatal in Main: {ex}");
                MessageBox.Show(ex.ToString(), "Fatal Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw; // keep non‑zero exit code
            }
            finally
            {
                try
                {
                    // Blocks Main until the async disconnect completes, after Application.Run has
                    // returned.
                    WebSocketManager.DisconnectAsync().GetAwaiter().GetResult();
                    Log("Disconnected WebSocketManager cleanly.");
                }
                catch (Exception ex) { Log($"Disconnect failed: {ex}"); }
                Log("=== App exiting ===");
                
                // Release the mutex if it was created
                if (singleInstanceMutex != null)
                {
                    // ReleaseMutex has to be called on the thread that acquired the mutex, which
                    // is Main's thread here.
                    singleInstanceMutex.ReleaseMutex();
                    singleInstanceMutex.Dispose();
                }
            }
        }

        // ── Diagnostic handlers ────────────────────────────────────────────────
        private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Log($"ThreadException: {e.Exception}");
            MessageBox.Show(e.Exception.ToString(), "UI Thread Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static void OnUnhandledException(object sender,
                                                 UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and may be null, so it is rendered with ToString
            // and a "<null>" fallback.
            Log($"UnhandledException: {e.ExceptionObject?.ToString() ?? "<null>"}" +
                (e.IsTerminating ? " (terminating)" : ""));
            if (e.IsTerminating)
            {
                try
                {
                    MessageBox.Show(e.ExceptionObject?.ToString() ?? "<null>",
                                    "Fatal Error", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }
                catch { /* ignore */ }
            }
        }

        private static void Log(string msg)
        {
            try
            {
                // Produces lines such as "[2024-01-05 09:03:07.412] msg". Any I/O failure is
                // swallowed, so logging never throws into callers.
                File.AppendAllText(LogFile,
                    $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {msg}{Environment.NewLine}");
            }
            catch { /* swallow */ }
        }
    }
}
