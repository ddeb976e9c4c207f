/*
 * Helpers that drive the program's forms on a single STA thread and talk to the chat server as a
 * second user. Ui queues each test body onto its own background thread, pumps window messages
 * while waiting, and then disposes every open form so the next test starts with none. Accounts
 * resets the program's shared static state and settings, then signs on through the real sign-on
 * window. BuddyClient opens its own WebSocket and authenticates. A background loop buffers each
 * incoming message and acknowledges those carrying a messageId, while WaitFor picks out matches.
 * Both WaitFor methods pump messages only for the calling thread, so forms advance only when they
 * are called inside Ui.Run.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using RetroInstantMessenger.Properties;

namespace RetroInstantMessenger.Tests
{
    /// <summary>
    /// Runs every test body on one long-lived UI thread, as the program runs its forms on one, and
    /// turns an exception raised inside a form's event handler into a test failure.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Test bodies, consumed in order by the one UI thread; Run adds to this queue from the
        /// test thread and blocks until its item has finished.
        /// </summary>
        private static readonly BlockingCollection<Action> work = new();
        /// <summary>
        /// Last exception reported through Application.ThreadException; it is written and read only
        /// on the UI thread and cleared at the start of each Run.
        /// </summary>
        private static Exception threadException;

        static Ui()
        {
            var thread = new Thread(() =>
            {
                // CatchException sends exceptions from event handlers to the ThreadException
                // handler below, so they are recorded instead of ending the loop.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                Application.ThreadException += (s, e) => threadException = e.Exception;
                // GetConsumingEnumerable blocks while the queue is empty, so the thread serves
                // every test; IsBackground lets the process exit without it.
                foreach (var action in work.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            using var done = new ManualResetEventSlim();
            work.Add(() =>
            {
                threadException = null;
                try
                {
                    body();
                    // Pumping for 200 ms after the body lets queued handlers run, so an exception
                    // they raise fails this test rather than the next one.
                    Pump(200);
                    error = threadException;
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    // OpenForms is copied first because disposing a form removes it from that
                    // collection during the loop.
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        form.Dispose();
                    }
                    done.Set();
                }
            });
            done.Wait();
            if (error != null)
            {
                // Capture rethrows on the test thread with the original stack trace kept.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>Handles window messages until the condition holds; fails after the timeout.</summary>
        public static void WaitFor(Func<bool> condition, string what, int timeoutMs = 15000)
        {
            var clock = Stopwatch.StartNew();
            // The condition is checked before any pumping, so a condition that already holds
            // returns at once; otherwise each pass pumps about 20 ms until the default 15 seconds
            // pass.
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > timeoutMs)
                {
                    throw new TimeoutException("Timed out waiting for " + what);
                }
                Pump(20);
            }
        }

        public static T Await<T>(Task<T> task)
        {
            // Waiting by pumping rather than blocking lets continuations posted back to the UI
            // thread run, so the task can complete.
            WaitFor(() => task.IsCompleted, "a task");
            // GetResult rethrows a faulted task's exception unwrapped rather than as an
            // AggregateException.
            return task.GetAwaiter().GetResult();
        }

        public static void Pump(int ms)
        {
            var clock = Stopwatch.StartNew();
            // The do-while makes at least one DoEvents pass even when ms is 0; Pump(20) gives
            // about two passes of 10 ms sleep each.
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            while (clock.ElapsedMilliseconds < ms);
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all descendants; Single throws when no control, or more than one, has the
            // name.
            return (T)parent.Controls.Find(name, true).Single();
        }
    }

    /// <summary>The sample accounts of stubs/ChatServer/accounts.json.</summary>
    internal static class Accounts
    {
        public const string RetroFan = "RetroFan", RetroFanPassword = "retro123";
        public const string PixelPal = "PixelPal", PixelPalPassword = "pixel123";
        public const string ModemKid = "ModemKid", ModemKidPassword = "modem123";

        /// <summary>Fresh settings and connection, as at a new start of the program.</summary>
        public static void FreshStart()
        {
            // As LoginForm.SignOut does: disconnect, then reset.
            var disconnect = WebSocketManager.DisconnectAsync();
            // Waits by pumping so a disconnect that continues on the UI thread can finish before
            // Reset runs.
            Ui.WaitFor(() => disconnect.IsCompleted, "the disconnect");
            WebSocketManager.Reset();
            // Clears what a previous sign-on left in the shared globals.
            Globals.globalToken = null;
            Globals.globalUsername = null;
            Globals.PendingBuddyListUpdate = null;
            // Fixed option values so each test starts from the same settings whatever an earlier
            // test changed.
            Settings.Default.CombineIMTabs = false;
            Settings.Default.SendMessageKey = "Enter";
            Settings.Default.MuteNotifications = true;
            Settings.Default.AutoAwayEnabled = false;
            Settings.Default.AutoAwayMinutes = 15;
            Settings.Default.ChatHistoryMode = (int)ChatHistoryMode.Keep;
            Settings.Default.LastAwayMessage = "";
            Settings.Default.DarkMode = false;
        }

        /// <summary>Signs on through the sign-on window, as a user does, and returns the buddy list.</summary>
        public static BuddyListForm SignOn(string screenName, string password)
        {
            FreshStart();
            var login = new LoginForm();
            login.Show();
            Ui.Find<ComboBox>(login, "ScreenNameComboBox").Text = screenName;
            Ui.Find<MaskedTextBox>(login, "LoginPasswordField").Text = password;
            Ui.Find<Button>(login, "SignOnButton").PerformClick();
            // The sign-on window hides once sign-on succeeds; the buddy list is then the single
            // instance from GetInstance.
            Ui.WaitFor(() => !login.Visible, "the sign-on to finish");
            var buddyList = BuddyListForm.GetInstance();
            Ui.WaitFor(() => buddyList.Visible, "the buddy list");
            return buddyList;
        }
    }

    /// <summary>A buddy's side of a conversation: a plain WebSocket to the stand-in chat server.</summary>
    internal sealed class BuddyClient : IDisposable
    {
        /// <summary>
        /// Locked in Send because both the test thread and the receive loop's acknowledgements
        /// send, and ClientWebSocket allows only one send at a time.
        /// </summary>
        private readonly ClientWebSocket socket = new();
        /// <summary>
        /// Filled by the receive loop's thread; seen belongs to the waiting thread and keeps
        /// messages that no wait has matched yet.
        /// </summary>
        private readonly BlockingCollection<JObject> received = new();
        private readonly List<JObject> seen = new();
        public string Token { get; private set; }

        public static BuddyClient SignOn(string screenName, string password)
        {
            var client = new BuddyClient();
            // The server address comes from RETROIM_CHAT_URL; Uri throws when the variable is
            // unset.
            client.socket.ConnectAsync(new Uri(Environment.GetEnvironmentVariable("RETROIM_CHAT_URL")), CancellationToken.None).Wait();
            _ = Task.Run(client.ReceiveLoop);
            client.Send(new JObject { ["type"] = "authenticate", ["screenname"] = screenName, ["password"] = password });
            // The token comes from the first message of type authentication and is sent with every
            // later SendText.
            client.Token = (string)client.WaitFor(m => (string)m["type"] == "authentication")["token"];
            return client;
        }

        public void Send(JObject message)
        {
            lock (socket)
            {
                socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message.ToString())), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }
        }

        public void SendText(string to, string message)
        {
            Send(new JObject
            {
                ["what"] = "message", ["kind"] = "text", ["task"] = "send", ["job"] = "msg_buddy",
                ["to"] = to, ["message"] = message, ["token"] = Token
            });
        }

        /// <summary>Waits, pumping the UI thread, for a message that matches; others stay for later waits.</summary>
        public JObject WaitFor(Func<JObject, bool> match, int timeoutMs = 15000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                Application.DoEvents();
                // Each TryTake waits up to 20 ms, so this drains all buffered messages and also
                // paces the outer loop.
                while (received.TryTake(out var message, 20))
                {
                    seen.Add(message);
                }
                // The earliest match in arrival order is returned and removed, so a later wait
                // cannot return it again.
                var found = seen.FirstOrDefault(match);
                if (found != null)
                {
                    seen.Remove(found);
                    return found;
                }
            }
            // The timeout message lists every message still unmatched, to show what did arrive.
            throw new TimeoutException("The buddy got no matching message, only: " + string.Join(" ", seen.Select(m => m.ToString(Newtonsoft.Json.Formatting.None))));
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[65536];
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                // Only result.Count bytes of the buffer belong to this receive.
                var message = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count));
                received.Add(message);
                // A message with a messageId and no type field gets an acknowledgement that echoes
                // the same id.
                if (message["messageId"] != null && message["type"] == null)
                {
                    Send(new JObject { ["type"] = "acknowledgement", ["messageId"] = message["messageId"] });
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // The close is bounded to 5 seconds and its errors are ignored, so Dispose always
                // reaches socket.Dispose.
                socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(5000);
            }
            catch (Exception)
            {
            }
            socket.Dispose();
        }
    }
}
