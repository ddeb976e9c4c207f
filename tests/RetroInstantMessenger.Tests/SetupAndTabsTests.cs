/*
 * Tests how choices in SetupForm take effect in windows that are already open: sound preview,
 * combined IM tabs, the dark-mode menu renderer and the chat history folder. It also checks that
 * status alerts reach a tab and that Enter reaches the IM input box. Settings are changed either
 * directly through Settings.Default or by setting designer-named controls and clicking saveButton,
 * and the effect is then read from the live forms. A new start is simulated by reloading settings
 * and clearing a private field through reflection.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RetroInstantMessenger.Properties;
using Xunit;

namespace RetroInstantMessenger.Tests
{
    public class SetupAndTabsTests
    {
        [Fact]
        public void ChoosingASoundPreviewsItWhileOpeningSetupPlaysNothing()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                // Muted, PlaySound says on the console which sound it would have played.
                Settings.Default.ReceiveMessageSound = "Retro";
                Settings.Default.SendMessageSound = "None";
                // Console output is captured so that the muted PlaySound notices can be read; the
                // finally block restores the previous writer.
                var console = new StringWriter();
                var before = Console.Out;
                Console.SetOut(console);
                try
                {
                    var setup = new SetupForm();
                    setup.Show();
                    Ui.Pump(100);
                    // Filling the sound boxes when setup opens must not play anything.
                    Assert.DoesNotContain("Sound muted", console.ToString());

                    // Changing the selection is expected to preview the sound, naming both the
                    // event and the sound.
                    Ui.Find<ComboBox>(setup, "sendMessageSoundComboBox").SelectedItem = "Retro";

                    Assert.Contains("Sound muted: message_sent (Retro)", console.ToString());
                    // Only the changed send sound plays, not the receive sound.
                    Assert.DoesNotContain("message_received", console.ToString());
                }
                finally
                {
                    Console.SetOut(before);
                }
            });
        }

        [Fact]
        public void AStatusAlertReachesTheBuddysTabInTheCombinedWindow()
        {
            Ui.Run(() =>
            {
                var buddyList = Accounts.SignOn(Accounts.RetroFan, Accounts.RetroFanPassword);
                // Turned on after sign-on, so the tabbed window is used from the next open onward.
                Settings.Default.CombineIMTabs = true;
                var buddy = BuddyClient.SignOn(Accounts.PixelPal, Accounts.PixelPalPassword);
                Ui.WaitFor(() => buddyList.IsBuddyOnline(Accounts.PixelPal), "the buddy to come online");
                // Also after the window that an earlier conversation had was closed with its last tab.
                buddyList.OpenMessageWindowForBuddy(Accounts.PixelPal);
                var firstTab = TabbedMessageForm.GetInstance().GetMessageWindow(Accounts.PixelPal);
                firstTab.Parent.Parent.Focus(); // as a click on the tab's close box does
                TabbedMessageForm.GetInstance().CloseConversation(Accounts.PixelPal);
                buddyList.OpenMessageWindowForBuddy(Accounts.PixelPal);
                // GetInstance is read again, because the first tabbed window may have gone with
                // its last tab.
                var tab = TabbedMessageForm.GetInstance().GetMessageWindow(Accounts.PixelPal);

                buddy.Dispose();

                // Disposing the buddy's client is expected to mark the tab "| Offline" and post
                // the offline line in it.
                Ui.WaitFor(() => tab.Text.EndsWith("| Offline"), "the tab to show the buddy offline");
                Assert.Contains("PixelPal has gone offline.", Ui.Find<RichTextBox>(tab, "chatRichTextBox").Text);
            });
        }

        [Fact]
        public void TurningCombinedTabsOffKeepsEachSplitWindowForTheNextMessage()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                Settings.Default.CombineIMTabs = true;
                var buddyList = BuddyListForm.GetInstance();
                buddyList.Show();
                buddyList.OpenMessageWindowForBuddy(Accounts.PixelPal);
                var setup = new SetupForm();
                setup.Show();
                // Unchecking and saving must split the open tab into a window of its own.
                Ui.Find<CheckBox>(setup, "combineIMTabsCheckBox").Checked = false;
                Ui.Find<Button>(setup, "saveButton").PerformClick();

                // The split window must be registered with the buddy list under the buddy's name.
                var window = buddyList.GetOpenMessageWindow(Accounts.PixelPal);
                Assert.NotNull(window);
                buddyList.ReceiveMessage(Accounts.PixelPal, "<HTML><BODY>after the split</BODY></HTML>");
                // The next message must reuse that window; Single throws if any other visible
                // top-level IM window was opened.
                Assert.Same(window, Application.OpenForms.OfType<MessageWindowForm>().Single(f => f.TopLevel && f.Visible));
            });
        }

        [Fact]
        public void EnterReachesTheImInputBoxInsteadOfTheSendButton()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                // With SHIFT+Enter as the send key, a plain Enter must go into the box instead of
                // sending.
                Settings.Default.SendMessageKey = "SHIFT+Enter";
                var window = new MessageWindowForm(Accounts.PixelPal);
                window.Show();
                var input = Ui.Find<TextBox>(window, "inputTextBox");
                input.Text = "line one";
                input.Focus();

                // A key goes through PreProcessMessage first, where the form's default button may take it.
                const int WM_KEYDOWN = 0x0100;
                var enter = Message.Create(input.Handle, WM_KEYDOWN, (IntPtr)Keys.Enter, IntPtr.Zero);

                // False means preprocessing did not consume Enter, not even the form's default
                // button, so the text stays unsent.
                Assert.False(input.PreProcessMessage(ref enter));
                Assert.Equal("line one", input.Text);
            });
        }

        [Fact]
        public void TurningDarkModeOffInSetupGivesTheMenuItsLightLookBack()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                var buddyList = BuddyListForm.GetInstance();
                buddyList.Show();
                var menu = Ui.Find<MenuStrip>(buddyList, "menuStrip1");

                // Dark first, then light: each save must swap the renderer, so the second pass
                // checks that the light look comes back.
                foreach (bool dark in new[] { true, false })
                {
                    var setup = new SetupForm();
                    setup.Show();
                    Ui.Find<CheckBox>(setup, "darkModeCheckBox").Checked = dark;
                    Ui.Find<Button>(setup, "saveButton").PerformClick();

                    Assert.Equal(dark, menu.Renderer is DarkModeMenuRenderer);
                }
            });
        }

        [Fact]
        public void AHistoryFolderChosenInSetupIsStillTheFolderAtTheNextStart()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                // A new temp path that does not exist yet, so the last assert shows that the
                // folder was created.
                string chosen = Path.Combine(Path.GetTempPath(), "chosen-history-" + Guid.NewGuid().ToString("N"));
                var setup = new SetupForm();
                setup.Show();
                Ui.Find<TextBox>(setup, "chatHistoryDirectoryTextBox").Text = chosen;
                Ui.Find<Button>(setup, "saveButton").PerformClick();

                // The next start: settings read back from disk, the folder resolved afresh.
                Settings.Default.Reload();
                // Clears the private cached folder so that Initialize resolves it from the
                // reloaded settings, as a new process would.
                typeof(ChatHistoryManager).GetField("_historyDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                ChatHistoryManager.Initialize();

                Assert.Equal(chosen, ChatHistoryManager.HistoryDirectory);
                Assert.True(Directory.Exists(chosen));
            });
        }
    }
}
