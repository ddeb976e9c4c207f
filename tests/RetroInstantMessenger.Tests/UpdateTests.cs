/*
 * Exercises UpdateChecker's version check and update start against the update service named by
 * environment variables. CheckAt sets RETROIM_UPDATE_URL and runs the check in a new AppDomain. It
 * copies the result out as strings through the domain's data, then restores the variable and
 * unloads the domain. The start tests call UpdateChecker directly. They check the installer file
 * in the temp folder and the log written beside the program.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace RetroInstantMessenger.Tests
{
    /// <summary>
    /// UpdateChecker against the stand-in update service. The service's address is read once per
    /// application domain, so each address gets a domain of its own.
    /// </summary>
    public class UpdateTests
    {
        private static string[] CheckAt(string updateServerUrl)
        {
            string before = Environment.GetEnvironmentVariable("RETROIM_UPDATE_URL");
            // Reusing the current domain's setup lets the new domain load the same assemblies from
            // the same base directory.
            var domain = AppDomain.CreateDomain("update check", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Environment variables are process-wide, so the new domain sees this value when
                // it first reads the address.
                Environment.SetEnvironmentVariable("RETROIM_UPDATE_URL", updateServerUrl);
                domain.DoCallBack(() =>
                {
                    var info = Task.Run(UpdateChecker.CheckForUpdatesAsync).GetAwaiter().GetResult();
                    // Strings cross the domain boundary as plain values: index 0 is
                    // IsUpdateAvailable as "True" or "False", then Version, ReleaseNotes and
                    // DownloadUrl; a null result stays null.
                    AppDomain.CurrentDomain.SetData("result", info == null ? null : new[] { info.IsUpdateAvailable.ToString(), info.Version, info.ReleaseNotes, info.DownloadUrl });
                });
                // Read before the finally block unloads the domain.
                return (string[])domain.GetData("result");
            }
            finally
            {
                // Restored even when the check throws, so later tests use the usual address.
                Environment.SetEnvironmentVariable("RETROIM_UPDATE_URL", before);
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ANewerVersionIsOfferedWithItsNotes()
        {
            var info = CheckAt(Environment.GetEnvironmentVariable("RETROIM_UPDATE_URL"));

            Assert.Equal("True", info[0]);
            Assert.Equal("1.4.0.11", info[1]);
            Assert.Contains("1.4.0.11", info[2]);
            Assert.EndsWith("/download/RetroIM.msi", info[3]);
        }

        [Fact]
        public void TheProgramsOwnVersionIsNotOffered()
        {
            var info = CheckAt(Environment.GetEnvironmentVariable("RETROIM_TEST_SAME_VERSION_URL"));

            Assert.Equal("False", info[0]);
            Assert.Equal(AppVersion.FullVersion, info[1]);
        }

        [Fact]
        public void AReplyThatIsNotTheVersionJsonGivesNull()
        {
            // The installer download answers in place of the version file.
            Assert.Null(CheckAt(Environment.GetEnvironmentVariable("RETROIM_UPDATE_URL") + "/download/RetroIM.msi?"));
        }

        [Fact]
        public async Task StartingTheUpdateDownloadsTheInstallerAndStartsTheUpdaterWithIt()
        {
            // Deleted first so the wait below sees only this run's log.
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.log");
            File.Delete(log);
            string installer = Path.Combine(Path.GetTempPath(), "RetroIM_Update.msi");

            bool started = await UpdateChecker.StartUpdateAsync(Environment.GetEnvironmentVariable("RETROIM_UPDATE_URL") + "/download/RetroIM.msi");

            Assert.True(started);
            Assert.StartsWith("placeholder installer", File.ReadAllText(installer));
            // The updater may write its log after StartUpdateAsync returns, so this polls up to
            // 100 times at 100 ms, about 10 seconds.
            for (int i = 0; i < 100 && !File.Exists(log); i++)
            {
                await Task.Delay(100);
            }
            Assert.Contains("would install " + installer, File.ReadAllText(log));
        }

        [Fact]
        public async Task WithoutTheUpdaterBesideTheProgramTheUpdateIsNotStarted()
        {
            string updater = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RetroIM_Updater.exe");
            // Moved back in the finally block so later tests still find the updater.
            File.Move(updater, updater + ".away");
            try
            {
                Assert.False(await UpdateChecker.StartUpdateAsync(Environment.GetEnvironmentVariable("RETROIM_UPDATE_URL") + "/download/RetroIM.msi"));
            }
            finally
            {
                File.Move(updater + ".away", updater);
            }
        }
    }
}
