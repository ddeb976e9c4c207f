/*
 * Covers the away feature through the real forms. The away window turns typed text into HTML.
 * BuddyListForm.SetAwayStatus shows or drops the AwayMessageNotification singleton, and messages
 * that arrive while away are listed there and answered automatically. Each test runs its body
 * inside Ui.Run and starts from Accounts.FreshStart or Accounts.SignOn, because the buddy list and
 * notification come from GetInstance and options from Settings.Default, so their state carries
 * over between tests. The helpers find controls by type or designer name, so renaming those
 * controls breaks these tests. The auto-away test calls the private timer handler through
 * reflection instead of waiting for real idle time.
 */
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using RetroInstantMessenger.Properties;
using Xunit;

namespace RetroInstantMessenger.Tests
{
    public class AwayTests
    {
        /// <summary>The HTML that the away window makes of a message typed into it.</summary>
        private static string AwayWindowHtml(string typed)
        {
            // The form is never shown here, so AwayMessage has to be built from the constructor's
            // text alone; the using block disposes the form right after the value is read.
            using (var awayWindow = new AwayMessageForm(typed, false))
            {
                return awayWindow.AwayMessage;
            }
        }

        /// <summary>
        /// Joins the text of every Label in the notification with newlines, so a Contains check can
        /// match text in any one label; text held by other control types is not seen.
        /// </summary>
        private static string Shown(AwayMessageNotification notification) =>
            string.Join("\n", notification.Controls.OfType<Label>().Select(l => l.Text));

        /// <summary>
        /// Single throws if the notification has no ListBox or more than one, so a layout change
        /// fails the test rather than reading the wrong list.
        /// </summary>
        private static ListBox ReceivedList(AwayMessageNotification notification) =>
            notification.Controls.OfType<ListBox>().Single();

        /// <summary>
        /// Reaches the item by designer name under the myRetroIMToolStripMenuItem entry; the cast
        /// throws if that entry is not a ToolStripMenuItem.
        /// </summary>
        private static ToolStripItem ShowAwayNotificationMenuItem(BuddyListForm buddyList) =>
            ((ToolStripMenuItem)Ui.Find<MenuStrip>(buddyList, "menuStrip1").Items["myRetroIMToolStripMenuItem"])
                .DropDownItems["showAwayNotificationToolStripMenuItem"];

        [Fact]
        public void GoingAwayShowsTheNotificationWithTheVariablesExpanded()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                // Sets the user name that %n is expected to expand to in the assertion below.
                Globals.globalUsername = Accounts.RetroFan;
                var buddyList = BuddyListForm.GetInstance();
                buddyList.Show();

                buddyList.SetAwayStatus(true, AwayWindowHtml("Hi %n, back at %t"));

                var notification = AwayMessageNotification.GetInstance();
                Assert.True(notification.Visible);
                // Only the hour and colon of the current time are checked, so %t is expected in a
                // 12-hour form without a leading zero; at 14:05, for example, the text must
                // contain "back at 2:".
                Assert.Contains("Hi RetroFan, back at " + DateTime.Now.ToString("h:"), Shown(notification));
                // No raw placeholder may be left in any label.
                Assert.DoesNotContain("%", Shown(notification));
            });
        }

        [Fact]
        public void ClosingTheNotificationHidesItAndReturningClosesIt()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                var buddyList = BuddyListForm.GetInstance();
                buddyList.Show();
                buddyList.SetAwayStatus(true, "<HTML><BODY>Out</BODY></HTML>");
                var notification = AwayMessageNotification.GetInstance();

                // Close on the notification is expected to hide it rather than dispose it, as the
                // asserts below check.
                notification.Close();
                // Pumps the message loop so that the close is processed before the form's state is
                // read.
                Ui.Pump(100);

                Assert.False(notification.IsDisposed);
                Assert.False(notification.Visible);
                // While the notification is hidden, the menu item that shows it again must be
                // available.
                Assert.True(ShowAwayNotificationMenuItem(buddyList).Available);

                // Coming back drops the singleton entirely, so GetInstance returns null and the
                // menu item disappears again.
                buddyList.SetAwayStatus(false, "");
                Assert.Null(AwayMessageNotification.GetInstance());
                Assert.False(ShowAwayNotificationMenuItem(buddyList).Available);
            });
        }

        [Fact]
        public void MessagesWhileAwayAreListedAndAnsweredWithTheExpandedMessage()
        {
            Ui.Run(() =>
            {
                // The user signs on through the app, and the buddy signs on as a separate
                // BuddyClient connection to the same server.
                var buddyList = Accounts.SignOn(Accounts.RetroFan, Accounts.RetroFanPassword);
                using var buddy = BuddyClient.SignOn(Accounts.PixelPal, Accounts.PixelPalPassword);
                // The typed "&" passes through the away window's HTML; the reply must bring it
                // back as a plain "&", with %n replaced by the sender's name.
                buddyList.SetAwayStatus(true, AwayWindowHtml("Hi %n, I am out & about"));
                // A new Guid keeps this message distinct from anything already in the notification
                // list.
                string text = "ping " + Guid.NewGuid().ToString("N");

                buddy.SendText(Accounts.RetroFan, "<HTML><BODY>" + text + "</BODY></HTML>");

                // The automatic reply reaches the buddy as a receive task from RetroFan, carrying
                // the expanded away text.
                var reply = buddy.WaitFor(m => (string)m["task"] == "receive" && (string)m["from"] == Accounts.RetroFan);
                Assert.Equal("Hi PixelPal, I am out & about", (string)reply["message"]);
                var received = ReceivedList(AwayMessageNotification.GetInstance());
                Ui.WaitFor(() => received.Items.Contains("PixelPal: " + text), "the message in the away notification");
                // While away, an incoming message goes to the notification list and does not open
                // an IM window.
                Assert.Empty(buddyList.GetAllOpenMessageWindows());

                // A buddy who is away too gets no answer: its message may be its own auto-reply.
                buddy.Send(new JObject { ["what"] = "away_status", ["away"] = true, ["message"] = "Out", ["token"] = buddy.Token });
                // Waits until the app has recorded the buddy as away; before that, the next
                // message would still be answered.
                Ui.WaitFor(() => buddyList.GetBuddyByScreenname(Accounts.PixelPal)?.AwayStatus == true, "the buddy's away status");
                buddy.SendText(Accounts.RetroFan, "Out");
                Ui.WaitFor(() => received.Items.Count == 2, "the second message in the away notification");
                // The 1500 ms wait must end in TimeoutException, which shows that no automatic
                // reply went back.
                Assert.Throws<TimeoutException>(() => buddy.WaitFor(m => (string)m["task"] == "receive", 1500));
            });
        }

        [Fact]
        public void TheAwayWindowKeepsFormattingAroundAnInsertAndSizesUnderACommaCulture()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                var culture = Thread.CurrentThread.CurrentCulture;
                // de-DE writes 10.5 as "10,5", so a font size that is written or read with the
                // thread culture instead of an invariant format would not survive the round trip.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    string html;
                    using (var awayWindow = new AwayMessageForm("Back soon", false))
                    {
                        awayWindow.Show();
                        var box = Ui.Find<RichTextBox>(awayWindow, "awayMessageRichTextBox");
                        // Selects "Back" (characters 0 to 3) and makes it 10.5 pt bold.
                        box.Select(0, 4);
                        box.SelectionFont = new Font(box.Font.FontFamily, 10.5f, FontStyle.Bold);
                        box.Select(5, 4);
                        Ui.Find<Button>(awayWindow, "linkButton").PerformClick();
                        html = awayWindow.AwayMessage;
                    }

                    // Reopening parses the saved HTML back into the box, so the formatting must
                    // survive a full write-and-read cycle.
                    using (var reopened = new AwayMessageForm(html, false))
                    {
                        var box = Ui.Find<RichTextBox>(reopened, "awayMessageRichTextBox");
                        Assert.Equal("Back http://", box.Text);
                        box.Select(0, 1);
                        // An exact float comparison: the size must come back as 10.5, neither
                        // rounded nor with the decimal comma misread.
                        Assert.Equal(10.5f, box.SelectionFont.Size);
                        Assert.True(box.SelectionFont.Bold);
                    }
                }
                finally
                {
                    // Restores the culture even if an assert fails, so later code on this thread
                    // runs under the old culture.
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            });
        }

        [Fact]
        public void AutoAwaySetsAwayWhenIdleAndBackAfterInputButLeavesAnAwaySetByHand()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                Settings.Default.AutoAwayEnabled = true;
                // With zero minutes, any idle time counts as inactivity, so the first tick is
                // expected to set away at once.
                Settings.Default.AutoAwayMinutes = 0;
                Settings.Default.AutoOnlineAfterActivity = true;
                var buddyList = BuddyListForm.GetInstance();
                buddyList.Show();
                // The private static handler is looked up by name; if it is renamed, tick is null
                // and Invoke throws.
                var tick = typeof(ActivityTracker).GetMethod("AutoAwayTimer_Tick", BindingFlags.NonPublic | BindingFlags.Static);

                // Calls the handler with a null sender and empty arguments, as a timer tick would.
                tick.Invoke(null, new object[] { null, EventArgs.Empty });

                Assert.True(buddyList.IsAway);
                Assert.Contains("Auto-away due to inactivity", Shown(AwayMessageNotification.GetInstance()));

                // Input less than a minute ago counts as activity.
                tick.Invoke(null, new object[] { null, EventArgs.Empty });
                Assert.False(buddyList.IsAway);

                // An auto-away ended by hand, then an away set by hand: input leaves that one on.
                tick.Invoke(null, new object[] { null, EventArgs.Empty });
                buddyList.SetAwayStatus(false, "");
                // With 15 minutes, the recent input no longer counts as idle, so this tick cannot
                // set away by itself.
                Settings.Default.AutoAwayMinutes = 15;
                tick.Invoke(null, new object[] { null, EventArgs.Empty });
                buddyList.SetAwayStatus(true, "<HTML><BODY>Lunch</BODY></HTML>");
                tick.Invoke(null, new object[] { null, EventArgs.Empty });
                // An away set by hand must survive the tick, even though recent input would end an
                // auto-away.
                Assert.True(buddyList.IsAway);
            });
        }

        [Fact]
        public void SigningOffWhileAwayStartsTheNextSessionAvailable()
        {
            Ui.Run(() =>
            {
                var buddyList = Accounts.SignOn(Accounts.RetroFan, Accounts.RetroFanPassword);
                buddyList.SetAwayStatus(true, "<HTML><BODY>Out</BODY></HTML>");

                // Sign-off is asynchronous; pumping until IsCompleted keeps the UI thread free to
                // finish it.
                var signOut = LoginForm.SignOut();
                Ui.WaitFor(() => signOut.IsCompleted, "the sign-off");
                // Signing on again must reuse the same buddy list instance.
                Assert.Same(buddyList, Accounts.SignOn(Accounts.RetroFan, Accounts.RetroFanPassword));

                // The new session starts available: not away, with the plain title and no
                // notification.
                Assert.False(buddyList.IsAway);
                Assert.Equal("Retro IM - Buddy List", buddyList.Text);
                Assert.Null(AwayMessageNotification.GetInstance());
            });
        }

        [Fact]
        public void FocusingTheHistoryOfAnImWindowRaisesNoError()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                var window = new MessageWindowForm(Accounts.PixelPal);
                window.Show();
                var history = Ui.Find<RichTextBox>(window, "chatRichTextBox");

                // Giving the history box focus must raise no error while the pump runs, and the
                // box must keep focus afterwards.
                history.Focus();
                Ui.Pump(300);

                Assert.True(history.Focused);
            });
        }
    }
}
