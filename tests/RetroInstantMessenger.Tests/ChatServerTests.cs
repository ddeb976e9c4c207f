/*
 * Drives the client's WebSocketManager and its forms against a chat server, with BuddyClient
 * acting as a second user on its own connection. Each test signs on through Accounts.SignOn, acts
 * through form methods, designer-named controls or raw JSON requests, and then waits with
 * Ui.WaitFor or BuddyClient.WaitFor for the effect on the other side, because server traffic
 * arrives asynchronously. The user name and token are read from Globals. Private members such as
 * LoginForm.WndProc and WebSocketManager.RefreshTokenAsync are called through reflection, so
 * renaming them breaks these tests.
 */
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using RetroInstantMessenger.Properties;
using Xunit;

namespace RetroInstantMessenger.Tests
{
    /// <summary>Through WebSocketManager and the forms, against the stand-in chat server.</summary>
    public class ChatServerTests
    {
        /// <summary>
        /// Appends "-" and the first eight hex digits of a new Guid, so a message can be told apart
        /// from those of earlier runs.
        /// </summary>
        private static string Unique(string text) => text + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Flattens the tree depth-first into paths. Each node yields its own text, and each
        /// descendant yields the parent's text, "/", and its own path. A group "Offline" holding
        /// ModemKid therefore yields "Offline" and "Offline/ModemKid", and deeper levels nest the
        /// same way, as in "a/b/c".
        /// </summary>
        private static IEnumerable<string> Nodes(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n.Text }.Concat(Nodes(n.Nodes).Select(c => n.Text + "/" + c)));

        [Fact]
        public void SigningOnTakesTheServersCasingTokenAndBuddyList()
        {
            Ui.Run(() =>
            {
                // Signs on in lower case; the asserts expect the server's casing, "RetroFan", to
                // replace it in Globals.
                var buddyList = Accounts.SignOn("retrofan", Accounts.RetroFanPassword);

                Assert.Equal(Accounts.RetroFan, Globals.globalUsername);
                Assert.False(string.IsNullOrEmpty(Globals.globalToken));
                // The pending update must list the groups in the server's order.
                Assert.Equal(new[] { "Buddies", "Friends" }, Globals.PendingBuddyListUpdate.Select(g => g.GroupName));
                var tree = Nodes(Ui.Find<TreeView>(buddyList, "buddyTreeView").Nodes).ToList();
                // ModemKid is expected under the Offline node rather than under its own group.
                Assert.Contains("Offline/ModemKid", tree);
                Assert.Contains("Friends", tree);
            });
        }

        [Fact]
        public void AWrongPasswordGivesTheServersMessage()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                // The error text must be the server's message, passed through unchanged.
                var result = Ui.Await(WebSocketManager.AuthenticateAsync(Accounts.RetroFan, "wrong-password"));

                Assert.False(result.Success);
                Assert.Equal("Incorrect screen name or password.", result.ErrorMessage);
            });
        }

        [Fact]
        public void WakingFromSleepAfterSigningOffBringsBackNoBuddyListOrTrayIcon()
        {
            Ui.Run(() =>
            {
                var buddyList = Accounts.SignOn(Accounts.RetroFan, Accounts.RetroFanPassword);
                var signOut = LoginForm.SignOut();
                Ui.WaitFor(() => signOut.IsCompleted, "the sign-off");
                var login = LoginForm.GetInstance();
                // The Windows power-broadcast message and its resume-from-suspend event code.
                const int WM_POWERBROADCAST = 0x0218, PBT_APMRESUMESUSPEND = 0x0007;
                // Builds the message as Windows would deliver it to the login form's window
                // handle.
                var resume = Message.Create(login.Handle, WM_POWERBROADCAST, (IntPtr)PBT_APMRESUMESUSPEND, IntPtr.Zero);

                // WndProc is protected, so it is called through reflection to deliver a resume
                // without a real sleep.
                typeof(LoginForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(login, new object[] { resume });

                // A resume after sign-off must neither reopen the buddy list nor recreate the tray
                // icon held in Globals.NotifyIcon.
                Assert.False(buddyList.Visible);
                Assert.Null(Globals.NotifyIcon);
            });
        }

        [Fact]
        public void AReceivedMessageOpensAnImWindowAndIsKeptInHistory()
        {
            Ui.Run(() =>
            {
                var buddyList = Accounts.SignOn(Accounts.RetroFan, Accounts.RetroFanPassword);
                using var buddy = BuddyClient.SignOn(Accounts.PixelPal, Accounts.PixelPalPassword);
                string text = Unique("hello");

                buddy.SendText(Accounts.RetroFan, text);

                // IM windows are keyed by screen name; the key appears once the message has
                // arrived.
                Ui.WaitFor(() => buddyList.GetAllOpenMessageWindows().ContainsKey(Accounts.PixelPal), "the IM window");
                var history = Ui.Find<RichTextBox>(buddyList.GetAllOpenMessageWindows()[Accounts.PixelPal], "chatRichTextBox");
                Ui.WaitFor(() => history.Text.Contains("PixelPal: " + text), "the message in the IM window");
                // Once, below the history and the line that starts the conversation.
                Assert.Equal(history.Text.IndexOf(text), history.Text.LastIndexOf(text));
                Assert.True(history.Text.IndexOf("Starting conversation with PixelPal") < history.Text.IndexOf(text));
                // Incoming lines in the history file end in "<< " plus the text, and exactly one
                // must match, so the message is logged only once.
                Assert.Single(ChatHistoryManager.LoadHistory(Accounts.PixelPal), line => line.EndsWith("<< " + text));
            });
        }

        [Fact]
        public void EachStatusChangeOfTheBuddyIsPostedOnceInTheOpenImWindow()
        {
            Ui.Run(() =>
            {
                var buddyList = Accounts.SignOn(Accounts.RetroFan, Accounts.RetroFanPassword);
                // Not in a using block, because the buddy's client is disposed partway through to
                // produce the offline line.
                var buddy = BuddyClient.SignOn(Accounts.PixelPal, Accounts.PixelPalPassword);
                Ui.WaitFor(() => buddyList.IsBuddyOnline(Accounts.PixelPal), "the buddy to come online");
                buddyList.OpenMessageWindowForBuddy(Accounts.PixelPal);
                var history = Ui.Find<RichTextBox>(buddyList.GetAllOpenMessageWindows()[Accounts.PixelPal], "chatRichTextBox");
                // Counts history lines that carry the status text between "***" markers, for
                // example "*** PixelPal is now online. ***".
                int Count(string line) => history.Text.Split('\n').Count(l => l.Contains("*** " + line + " ***"));

                // A raw away_status request on the buddy's own connection, authorised by its
                // token.
                buddy.Send(new JObject { ["what"] = "away_status", ["away"] = true, ["message"] = "Out", ["token"] = buddy.Token });
                Ui.WaitFor(() => Count("PixelPal is away: Out") > 0, "the away line");
                buddy.Send(new JObject { ["what"] = "away_status", ["away"] = false, ["token"] = buddy.Token });
                Ui.WaitFor(() => Count("PixelPal is no longer away.") > 0, "the return line");
                buddy.Dispose();
                Ui.WaitFor(() => Count("PixelPal has gone offline.") > 0, "the offline line");
                using var again = BuddyClient.SignOn(Accounts.PixelPal, Accounts.PixelPalPassword);
                Ui.WaitFor(() => Count("PixelPal is now online.") > 0, "the online line");
                // Extra pumping gives any duplicate alerts time to arrive before the lines are
                // counted.
                Ui.Pump(300);

                // Each change must be posted exactly once; the offline line is only waited for and
                // not counted.
                Assert.Equal(1, Count("PixelPal is away: Out"));
                Assert.Equal(1, Count("PixelPal is no longer away."));
                Assert.Equal(1, Count("PixelPal is now online."));
            });
        }

        [Fact]
        public void AMessageTypedInAnImWindowReachesTheBuddy()
        {
            Ui.Run(() =>
            {
                var buddyList = Accounts.SignOn(Accounts.RetroFan, Accounts.RetroFanPassword);
                using var buddy = BuddyClient.SignOn(Accounts.PixelPal, Accounts.PixelPalPassword);
                buddyList.OpenMessageWindowForBuddy(Accounts.PixelPal);
                var window = buddyList.GetAllOpenMessageWindows()[Accounts.PixelPal];
                // The text holds an apostrophe, a tag-like "<b>", "&" and quotes, all special in
                // HTML, so it tests escaping on the way out.
                string id = Unique("typed"), text = id + " it's <b> & \"co\"";

                Ui.Find<TextBox>(window, "inputTextBox").Text = text;
                Ui.Find<Button>(window, "sendButton").PerformClick();

                // The buddy must receive a typing indicator from the sender as well as the message
                // itself.
                var typing = buddy.WaitFor(m => (string)m["what"] == "typing_indicator");
                Assert.Equal(Accounts.RetroFan, (string)typing["from"]);
                // Matched on the unique id, because the message arrives as HTML and need not equal
                // the typed text.
                var message = buddy.WaitFor(m => (string)m["task"] == "receive" && ((string)m["message"]).Contains(id));
                Assert.Equal(Accounts.RetroFan, (string)message["from"]);
                // Shown as typed: the entities that escape it in the HTML are decoded for display.
                Assert.Contains("RetroFan: " + text, Ui.Find<RichTextBox>(window, "chatRichTextBox").Text);
            });
        }

        [Fact]
        public void TypingByTheBuddyShowsInTheImWindow()
        {
            Ui.Run(() =>
            {
                var buddyList = Accounts.SignOn(Accounts.RetroFan, Accounts.RetroFanPassword);
                using var buddy = BuddyClient.SignOn(Accounts.PixelPal, Accounts.PixelPalPassword);
                buddyList.OpenMessageWindowForBuddy(Accounts.PixelPal);
                var window = buddyList.GetAllOpenMessageWindows()[Accounts.PixelPal];

                // The buddy's own typing_indicator request, addressed to RetroFan with typing set
                // to true.
                buddy.Send(new JObject
                {
                    ["action"] = "typing_indicator", ["from"] = Accounts.PixelPal, ["to"] = Accounts.RetroFan,
                    ["typing"] = true, ["token"] = buddy.Token
                });

                // Both the window title and statusLabel must show the typing text.
                Ui.WaitFor(() => window.Text.EndsWith("typing..."), "the typing indicator");
                Assert.Equal("PixelPal is typing...", Ui.Find<Label>(window, "statusLabel").Text);
            });
        }

        [Fact]
        public void AddingABuddyAndRemovingAGroupComeBackWithTheNewList()
        {
            Ui.Run(() =>
            {
                // PixelPal's list is expected to already hold RetroFan under Buddies, as the last
                // assert checks.
                var buddyList = Accounts.SignOn(Accounts.PixelPal, Accounts.PixelPalPassword);
                var setupTree = Ui.Find<TreeView>(buddyList, "listSetupTreeView");

                // ContinueWith(t => true) gives Ui.Await a task with a result that completes with
                // true whether the request succeeded or failed, so the outcome is judged through
                // the setup tree.
                Ui.Await(WebSocketManager.AddBuddy(Accounts.ModemKid, "Testers").ContinueWith(t => true));
                // Adding to a group that does not exist is expected to create it with the buddy
                // inside.
                Ui.WaitFor(() => Nodes(setupTree.Nodes).Contains("Testers/ModemKid"), "the new group with its buddy");

                Ui.Await(WebSocketManager.RemoveGroup("Testers").ContinueWith(t => true));
                // Removing the group must leave the other groups and their buddies in place.
                Ui.WaitFor(() => !Nodes(setupTree.Nodes).Contains("Testers"), "the group to go");
                Assert.Contains("Buddies/RetroFan", Nodes(setupTree.Nodes));
            });
        }

        [Fact]
        public void GoingAwayReachesAWatcherAsAnAlert()
        {
            Ui.Run(() =>
            {
                var buddyList = Accounts.SignOn(Accounts.RetroFan, Accounts.RetroFanPassword);
                using var watcher = BuddyClient.SignOn(Accounts.ModemKid, Accounts.ModemKidPassword);

                buddyList.SetAwayStatus(true, "<HTML><BODY>Gone fishing</BODY></HTML>");

                // ModemKid receives the change as a status alert that names RetroFan with
                // awayStatus set to true.
                var alert = watcher.WaitFor(m => (string)m["kind"] == "status" && (string)m["who"] == Accounts.RetroFan && (bool)m["awayStatus"]);
                // The alert's job is status_online even though the user is away; away is carried
                // in awayStatus and awayMsg.
                Assert.Equal("status_online", (string)alert["job"]);
                Assert.Contains("Gone fishing", (string)alert["awayMsg"]);
            });
        }

        [Fact]
        public void ARefreshedTokenReplacesTheOldOneAndServesTheBuddyList()
        {
            Ui.Run(() =>
            {
                Accounts.SignOn(Accounts.ModemKid, Accounts.ModemKidPassword);
                string oldToken = Globals.globalToken;
                // Invokes the private static RefreshTokenAsync with no arguments and casts the
                // result to Task so its completion can be polled.
                var refresh = (Task)typeof(WebSocketManager).GetMethod("RefreshTokenAsync", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

                Ui.WaitFor(() => refresh.IsCompleted, "the token refresh");

                Assert.False(string.IsNullOrEmpty(Globals.globalToken));
                Assert.NotEqual(oldToken, Globals.globalToken);
                // The new token must be accepted for a buddy list request, and that list must
                // still hold PixelPal under Buddies.
                var groups = Ui.Await(WebSocketManager.GetBuddyList());
                Assert.Contains(groups.Single(g => g.GroupName == "Buddies").Buddies, b => b.Screenname == Accounts.PixelPal);
            });
        }
    }
}
