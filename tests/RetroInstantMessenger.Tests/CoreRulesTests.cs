/*
 * Checks the rules of the helpers that need no server. ChatHistoryManager has keep, don't-keep and
 * clear-on-restart modes and a line limit. The remaining tests cover Settings saved and reloaded,
 * saved login preferences, and remembered window positions. Each history test points
 * HistoryDirectory at a new temp folder and uses a random buddy name, so it starts with empty
 * history; mode and count are reset through Settings.Default first and then changed on
 * ChatHistoryManager directly.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RetroInstantMessenger.Properties;
using Xunit;

namespace RetroInstantMessenger.Tests
{
    public class ChatHistoryManagerTests
    {
        /// <summary>
        /// Sets the mode to Keep and the count to 50, then picks a unique temp folder and buddy
        /// name, so no other test's history is read.
        /// </summary>
        private static string UseFreshHistory()
        {
            Settings.Default.ChatHistoryMode = (int)ChatHistoryMode.Keep;
            Settings.Default.ChatHistoryMessageCount = 50;
            ChatHistoryManager.HistoryDirectory = Path.Combine(Path.GetTempPath(), "history-" + Guid.NewGuid().ToString("N"));
            return "Buddy" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Fact]
        public void LoggedMessagesComeBackWithTheirDirection()
        {
            string buddy = UseFreshHistory();
            // Outgoing lines end in "] >> text" and incoming lines in "] << text", after a
            // bracketed prefix.
            ChatHistoryManager.LogMessage(buddy, "hi there", isOutgoing: true);
            ChatHistoryManager.LogMessage(buddy, "hello back", isOutgoing: false);

            var history = ChatHistoryManager.LoadHistory(buddy);

            Assert.Equal(2, history.Count);
            Assert.EndsWith("] >> hi there", history[0]);
            Assert.EndsWith("] << hello back", history[1]);
        }

        [Fact]
        public void OnlyTheLastHistoryMessageCountLinesAreLoaded()
        {
            string buddy = UseFreshHistory();
            for (int i = 1; i <= 5; i++)
            {
                ChatHistoryManager.LogMessage(buddy, "line " + i, isOutgoing: true);
            }
            ChatHistoryManager.HistoryMessageCount = 2;

            var history = ChatHistoryManager.LoadHistory(buddy);

            Assert.Equal(2, history.Count);
            Assert.EndsWith("line 4", history[0]);
            Assert.EndsWith("line 5", history[1]);
        }

        [Fact]
        public void DontKeepNeitherLogsNorLoads()
        {
            string buddy = UseFreshHistory();
            ChatHistoryManager.LogMessage(buddy, "kept", isOutgoing: true);
            // DontKeep blocks the next write and makes LoadHistory return nothing. The line
            // written earlier stays stored and comes back once Keep is restored.
            ChatHistoryManager.HistoryMode = ChatHistoryMode.DontKeep;
            ChatHistoryManager.LogMessage(buddy, "not kept", isOutgoing: true);

            Assert.Empty(ChatHistoryManager.LoadHistory(buddy));
            ChatHistoryManager.HistoryMode = ChatHistoryMode.Keep;
            Assert.EndsWith("kept", Assert.Single(ChatHistoryManager.LoadHistory(buddy)));
        }

        [Fact]
        public void ClearOnRestartClearsAtInitializeThenKeeps()
        {
            string buddy = UseFreshHistory();
            ChatHistoryManager.LogMessage(buddy, "old news", isOutgoing: false);
            ChatHistoryManager.HistoryMode = ChatHistoryMode.ClearOnRestart;

            // Initialize clears the history and switches the mode back to Keep, so only the first
            // start after the choice clears anything.
            ChatHistoryManager.Initialize();

            Assert.Equal(ChatHistoryMode.Keep, ChatHistoryManager.HistoryMode);
            Assert.Empty(ChatHistoryManager.LoadHistory(buddy));
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void SettingsLeftAtTheirDefaultsKeepThemAcrossASaveAndTheNextStart()
        {
            Settings.Default.LastUsername = "Dana";
            Settings.Default.Save();
            // Reload reads the values back from the saved settings, as the next start would.
            Settings.Default.Reload();

            Assert.Equal("Dana", Settings.Default.LastUsername);

            // Settings that were never touched must still hold their defaults after the reload.
            Assert.Equal("Arial, 10pt", Settings.Default.DefaultMessageFont);
            Assert.Equal("Black", Settings.Default.DefaultAwayMessageColor);
        }
    }

    public class LoginFormPreferencesTests
    {
        [Fact]
        public void PasswordIsStoredProtectedAndGivenOnlyToTheLastUser()
        {
            LoginFormPreferences.SavePreferences("Alice", "secret99", autoLogin: false);

            Assert.Equal("secret99", LoginFormPreferences.GetPassword("Alice"));
            Assert.Equal("", LoginFormPreferences.GetPassword("Bob"));
            // The stored Password setting must not contain the plain text, and only the user saved
            // last gets the password back; any other name gets an empty string.
            Assert.DoesNotContain("secret99", Settings.Default.Password);
            Assert.Contains("Alice", LoginFormPreferences.GetUsernames().Cast<string>());

            // Saving an empty password clears the stored value completely.
            LoginFormPreferences.SavePreferences("Alice", "", autoLogin: false);
            Assert.Equal("", Settings.Default.Password);
            Assert.Equal("", LoginFormPreferences.GetPassword("Alice"));
        }

        [Fact]
        public void AutoLoginHoldsForTheLastUserOnly()
        {
            LoginFormPreferences.SavePreferences("Bob", "hunter22", autoLogin: true);
            // Saving a second user with auto-login moves the flag to that user only.
            LoginFormPreferences.SavePreferences("Carol", "hunter33", autoLogin: true);

            Assert.True(LoginFormPreferences.GetAutoLogin("Carol"));
            Assert.False(LoginFormPreferences.GetAutoLogin("Bob"));
        }
    }

    public class WindowFormPreferencesTests
    {
        [Fact]
        public void SavedPositionIsWhereTheNextWindowOpens()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                using (var moved = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(123, 45) })
                {
                    // Saves a manually placed form's location under the key that IM windows read.
                    WindowFormPreferences.SaveWindowPosition("LastIMWindowPosition", moved);
                }

                // An IM window with no position of its own opens where the last one was.
                using (var window = new MessageWindowForm("Buddy" + Guid.NewGuid().ToString("N").Substring(0, 8)))
                {
                    Assert.Equal(FormStartPosition.Manual, window.StartPosition);
                    Assert.Equal(new Point(123, 45), window.Location);
                }
            });
        }

        [Fact]
        public void NothingSavedLeavesCenterScreen()
        {
            Ui.Run(() =>
            {
                using (var form = new Form { StartPosition = FormStartPosition.Manual })
                {
                    // With nothing saved under a random key, the form is switched from Manual to
                    // CenterScreen.
                    WindowFormPreferences.LoadWindowPosition("Never" + Guid.NewGuid().ToString("N"), form);
                    Assert.Equal(FormStartPosition.CenterScreen, form.StartPosition);
                }
            });
        }
    }
}
