/*
 * Keeps one client WebSocket connection to the chat server and turns the JSON frames sent over it
 * into buddy list, status, text and typing updates on the buddy list window. ConnectAsync opens
 * the socket and, when no loops are running, starts two background loops: ProcessMessages drains
 * the outgoing queue that EnqueueMessage fills, and ReceiveMessages reads whole messages and
 * routes them through HandleReceivedMessage. Request/reply calls such as AuthenticateAsync,
 * GetBuddyList and RefreshTokenAsync subscribe a temporary MessageReceived handler before sending,
 * then finish when the matching reply type arrives or a timeout expires. All state is static and
 * shared: _connectionLock orders connect, disconnect and reset, _sendLock orders writes, and a
 * timer retries a lost connection every 30 seconds. The buddy, group and away requests read the
 * screenname and token from Globals, and AuthenticateAsync is where the token is stored.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RetroInstantMessenger
{
    /// <summary>
    /// Every field below is static, so there is one connection per process, and UI code, the two
    /// loops and both timers all share it.
    /// </summary>
    public static class WebSocketManager
    {
        /// <summary>
        /// The current socket. ConnectAsync replaces it on every attempt that does not find it
        /// open, and DisconnectAsync, Reset and FastExit set it to null, so readers reach it
        /// through ?. before use.
        /// </summary>
        private static ClientWebSocket _ws;
        /// <summary>
        /// Read once, when the class is first used, so setting RETROIM_CHAT_URL later has no
        /// effect. The fallback applies only when the variable is absent (null); an empty value is
        /// used as it is.
        /// </summary>
        private static readonly string WebSocketUrl = Environment.GetEnvironmentVariable("RETROIM_CHAT_URL") ?? "wss://chat.service.example/ws";
        /// <summary>
        /// Created anew by each connection attempt. Its token cancels the loops' waits, every
        /// receive and every send. The loops read this field on each pass, so after a reconnect
        /// they pick up the new token.
        /// </summary>
        private static CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// A one-slot SemaphoreSlim serves as a lock that can be held across await, so
        /// ConnectAsync, DisconnectAsync and Reset never overlap. FastExit does not take it.
        /// </summary>
        private static readonly SemaphoreSlim _connectionLock = new(1, 1);
        /// <summary>
        /// A WebSocket allows one send at a time; the send loop, the receive loop's
        /// acknowledgements and the callers' direct sends take turns through this.
        /// </summary>
        private static readonly SemaphoreSlim _sendLock = new(1, 1);
        /// <summary>
        /// Outgoing messages waiting for ProcessMessages. ConcurrentQueue lets any thread enqueue
        /// while the loop dequeues.
        /// </summary>
        private static readonly ConcurrentQueue<string> _messageQueue = new();
        /// <summary>
        /// Wakes ProcessMessages. Because it auto-resets, one Set releases one wait and then
        /// clears, so several enqueues before the loop wakes collapse into one signal. The loop
        /// drains until the queue is empty, so one signal is enough.
        /// </summary>
        private static readonly AutoResetEvent _messageAvailable = new(false);
        /// <summary>
        /// Both loops keep running while this is true, and ConnectAsync starts them only when it is
        /// false, so a reconnect reuses loops that are already running. volatile makes a write from
        /// one thread visible to the loops' checks on other threads.
        /// </summary>
        private static volatile bool _isProcessing = false;
        /// <summary>
        /// Kept so that DisconnectAsync and Reset can wait on the loops before letting go of them.
        /// </summary>
        private static Task? _processTask;
        private static Task? _receiveTask;
        /// <summary>
        /// Raised by HandleReceivedMessage only for authentication, token_refreshed and buddy_list
        /// frames. It runs on the receive loop's thread, so every handler finishes before the next
        /// frame is read.
        /// </summary>
        public static event EventHandler<string> MessageReceived;
        /// <summary>
        /// Counts the timer's retries since the last successful connect. Once it reaches
        /// MaxReconnectionAttempts, the timer keeps firing but stops connecting.
        /// </summary>
        private static int _reconnectionAttempts = 0;
        /// <summary>
        /// Fires every 30 seconds once a connect has succeeded. StartReconnectionTimer creates it,
        /// and DisconnectAsync, Reset and FastExit dispose it.
        /// </summary>
        private static System.Threading.Timer? _reconnectionTimer;
        private const int MaxReconnectionAttempts = 10;
        /// <summary>
        /// Runs RefreshTokenAsync every 20 hours after a successful login. Only Reset and FastExit
        /// dispose it.
        /// </summary>
        private static System.Threading.Timer? _tokenRefreshTimer;

        /// <summary>
        /// Returns true when the socket ends up open and false on any failure. Exceptions are
        /// caught and logged, not thrown. Because it waits on _connectionLock, a reconnection tick
        /// and a user's login cannot open two sockets at once.
        /// </summary>
        public static async Task<bool> ConnectAsync()
        {
            await _connectionLock.WaitAsync();
            try
            {
                // A call while already connected changes nothing and still reports success, so
                // AuthenticateAsync can call it unconditionally.
                if (_ws?.State == WebSocketState.Open)
                {
                    Console.WriteLine("WebSocket is already connected.");
                    return true;
                }

                // Each attempt gets a new socket and a new token source, because a ClientWebSocket
                // cannot connect a second time once it has been used.
                _ws = new ClientWebSocket();
                _cancellationTokenSource = new CancellationTokenSource();
                Console.WriteLine($"Connecting to WebSocket server at {WebSocketUrl}...");

                try
                {
                    // The linked source is canceled either by the 10-second CancelAfter or by a
                    // cancel of the session source. Both surface as OperationCanceledException and
                    // land in the timeout branch below.
                    using var cts = CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSource.Token);
                    cts.CancelAfter(TimeSpan.FromSeconds(10)); // 10 second timeout

                    // A malformed WebSocketUrl makes new Uri throw UriFormatException here, and
                    // the general catch below logs it.
                    await _ws.ConnectAsync(new Uri(WebSocketUrl), cts.Token);
                    Console.WriteLine("Connected to WebSocket server");

                    // The flag must be set before the tasks are created. Each loop checks it on
                    // entry and would exit at once if it were still false.
                    if (!_isProcessing)
                    {
                        _isProcessing = true;
                        _processTask = ProcessMessages();
                        _receiveTask = ReceiveMessages();
                    }

                    _reconnectionAttempts = 0; // Reset counter on successful connection
                    // Restarting the timer here puts the first retry check 30 seconds after each
                    // successful connect. The timer exists only once some connect has succeeded,
                    // so before that, a failed attempt is not retried by it.
                    StartReconnectionTimer();
                    return true;
                }
                catch (OperationCanceledException)
                {
                    Console.WriteLine("WebSocket connection timed out after 10 seconds");
                    Console.WriteLine("This may indicate a network connectivity issue or firewall blocking the connection");
                }
                catch (WebSocketException wsEx)
                {
                    Console.WriteLine($"WebSocket connection error: {wsEx.Message}");
                    Console.WriteLine($"WebSocket error code: {wsEx.WebSocketErrorCode}");
                    Console.WriteLine($"Stack trace: {wsEx.StackTrace}");
                }
                catch (HttpRequestException httpEx)
                {
                    Console.WriteLine($"HTTP request error: {httpEx.Message}");
                    Console.WriteLine($"Stack trace: {httpEx.StackTrace}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Unexpected error during connection: {ex.Message}");
                    Console.WriteLine($"Stack trace: {ex.StackTrace}");
                }
                // Reached only through one of the catches above; the finally block still releases
                // the lock.
                return false;
            }
            finally
            {
                _connectionLock.Release();
            }
        }

        /// <summary>
        /// Disposes any earlier timer first, so only one retry timer exists. Disposing a Timer does
        /// not stop a callback that is already running, which lets a successful retry replace the
        /// very timer that started it.
        /// </summary>
        private static void StartReconnectionTimer()
        {
            _reconnectionTimer?.Dispose();
            _reconnectionTimer = new System.Threading.Timer(async _ =>
            {
                // A check runs every 30 seconds, and 10 attempts are allowed, so a lost connection
                // is retried for about five minutes (10 × 30 s) before the timer goes idle. A
                // success inside ConnectAsync sets the count back to zero.
                if (_ws?.State != WebSocketState.Open && _reconnectionAttempts < MaxReconnectionAttempts)
                {
                    _reconnectionAttempts++;
                    Console.WriteLine($"Attempting to reconnect (Attempt {_reconnectionAttempts})");
                    await ConnectAsync();
                }
            }, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Graceful shutdown: it stops the loops, sends a close frame, then waits at most 5 seconds
        /// for each loop. Unlike Reset, it leaves the token refresh timer, queued messages and
        /// event subscribers as they are, so queued messages go out after the next connect.
        /// </summary>
        public static async Task DisconnectAsync()
        {
            await _connectionLock.WaitAsync();
            try
            {
                // The flag is cleared before the cancel, so a loop woken by the cancellation sees
                // false and leaves its while loop instead of waiting again.
                _isProcessing = false;
                _cancellationTokenSource?.Cancel();
                // Disposed so the retry timer cannot reconnect after a deliberate disconnect. The
                // field keeps the disposed instance until a later successful connect replaces it.
                _reconnectionTimer?.Dispose();

                if (_ws != null)
                {
                    if (_ws.State == WebSocketState.Open)
                    {
                        // Uses CancellationToken.None because the session token was just canceled,
                        // and passing it would abort the close handshake at once.
                        await _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing", CancellationToken.None);
                    }
                    _ws.Dispose();
                    _ws = null;
                }

                // Wait for tasks with timeout
                if (_processTask != null) await Task.WhenAny(_processTask, Task.Delay(5000));
                // The two waits take up to 10 seconds in total. WhenAny never throws, so a loop
                // that faulted or is still running does not stop the disconnect.
                if (_receiveTask != null) await Task.WhenAny(_receiveTask, Task.Delay(5000));

                Console.WriteLine("WebSocket connection closed.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during WebSocket disconnect: {ex.Message}");
            }
            finally
            {
                _connectionLock.Release();
            }
        }

        /// <summary>
        /// Completely resets all WebSocketManager state for a clean logout.
        /// This ensures that when the user logs back in, everything will work properly.
        /// </summary>
        public static void Reset()
        {
            // Wait for exclusive access to the connection
            _connectionLock.Wait();
            try
            {
                // Cancel all pending operations
                if (_ws != null)
                {
                    // Blocks the calling thread until the close handshake completes. Reset is
                    // synchronous throughout, so a caller waits on network I/O and on the loops.
                    if (_ws.State == WebSocketState.Open)
                    {
                        // If we're still connected, close the connection properly
                        _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "Resetting", CancellationToken.None).Wait();
                    }
                    _ws.Dispose();
                    _ws = null;
                }

                // Cancel all operations and clean up resources
                _cancellationTokenSource?.Cancel();
                // The source is canceled before it is disposed, so anything waiting on its token
                // is released. The field is then set to null, and the next ConnectAsync creates a
                // fresh source.
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;

                // Cancel the token refresh timer
                _tokenRefreshTimer?.Dispose();
                _tokenRefreshTimer = null;

                // Reset all state variables
                _isProcessing = false;

                _reconnectionTimer?.Dispose();
                // Set to null as well as disposed, so the ?. checks elsewhere treat the timer as
                // absent.
                _reconnectionTimer = null;

                // Back to zero, so a later login gets the full 10 retries again.
                _reconnectionAttempts = 0;

                // Clear any queued messages
                while (_messageQueue.TryDequeue(out _)) { }
                // The loop above discards unsent messages. Resetting the event drops any pending
                // wake-up, so the next session's send loop does not start with an old signal.
                _messageAvailable.Reset();

                // Wait briefly for the tasks, then clear references
                var tasks = new[] { _processTask ?? Task.CompletedTask, _receiveTask ?? Task.CompletedTask };
                // Waits at most 5 seconds for both loops together. The result of Wait is not
                // checked, so the references are cleared whether or not the loops finished.
                Task.WhenAll(tasks).Wait(5000);
                _processTask = null;
                _receiveTask = null;

                // Clear any pending events
                MessageReceived = null;

                Console.WriteLine("WebSocketManager has been fully reset.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during Reset: {ex.Message}");
            }
            finally
            {
                _connectionLock.Release();
            }
        }

        /// <summary>
        /// Completely aborts the WebSocket connection without waiting for graceful shutdown.
        /// Use this when you need to quickly exit the application and can't wait for normal disconnect.
        /// </summary>
        public static void FastExit()
        {
            // Takes no lock and waits for nothing, so it can run even while ConnectAsync,
            // DisconnectAsync or Reset holds _connectionLock.
            try
            {
                _isProcessing = false;
                _cancellationTokenSource?.Cancel();
                _reconnectionTimer?.Dispose();

                if (_ws != null)
                {
                    try
                    {
                        if (_ws.State == WebSocketState.Open)
                        {
                            // Abort drops the connection without a close handshake, so no network
                            // round trip is waited for.
                            _ws.Abort();
                        }
                        _ws.Dispose();
                    }
                    catch { /* Ignoring exceptions during forced shutdown */ }
                    // Set to null even when Abort or Dispose threw, because the inner catch
                    // swallows their exceptions.
                    _ws = null;
                }

                // Cancel the token refresh timer
                _tokenRefreshTimer?.Dispose();

                // No need to wait for tasks that won't complete in fast exit scenario
                _reconnectionTimer?.Dispose();

                Console.WriteLine("WebSocket fast exit completed.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during fast exit: {ex.Message}");
            }
        }

        /// <summary>
        /// Target shape for buddy_list arrays in server JSON, filled through ToObject. By default
        /// Json.NET matches JSON keys to these property names without regard to case, and keys that
        /// are missing leave the defaults, such as null strings and lists.
        /// </summary>
        public class BuddyGroup
        {
            public string GroupName { get; set; }
            public List<Buddy> Buddies { get; set; }
        }

        /// <summary>
        /// One entry in a group. Online and AwayStatus are false when the JSON omits them.
        /// </summary>
        public class Buddy
        {
            public string Screenname { get; set; }
            public bool Online { get; set; }
            public DateTime LastSeen { get; set; }
            public string AwayMsg { get; set; }
            public bool AwayStatus { get; set; }
        }

        /// <summary>
        /// Throws InvalidOperationException when not connected. Throws TimeoutException when no
        /// buddy_list frame arrives within 10 seconds. Otherwise it returns the parsed groups,
        /// which are null if the reply has no buddy_list key.
        /// </summary>
        public static async Task<List<BuddyGroup>> GetBuddyList()
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("WebSocket is not connected.");
            }

            var request = new JObject
            {
                ["type"] = "get_buddy_list",
                ["token"] = Globals.globalToken
            };

            // Wait for the response
            var tcs = new TaskCompletionSource<List<BuddyGroup>>();

            // Set up temporary handler for this request
            EventHandler<string> tempHandler = null;
            // Sees every authentication, token_refreshed and buddy_list frame while subscribed,
            // but reacts only to buddy_list. TrySetResult lets only the first such frame complete
            // the task. A conversion error fails the task, and the await below rethrows it.
            tempHandler = (sender, message) =>
            {
                try
                {
                    var parsedData = JObject.Parse(message);
                    if (parsedData["type"]?.ToString() == "buddy_list")
                    {
                        var buddyList = parsedData["buddy_list"]?.ToObject<List<BuddyGroup>>();
                        tcs.TrySetResult(buddyList);
                    }
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            };

            // Subscribed before sending, so a fast reply cannot arrive before anyone is listening.
            MessageReceived += tempHandler;

            try
            {
                // If the socket has closed meanwhile, SendMessageAsync only logs and returns, and
                // the call then ends in the timeout below.
                await SendMessageAsync(request.ToString());

                // Wait for response with timeout
                var timeoutTask = Task.Delay(TimeSpan.FromSeconds(10));
                var completedTask = await Task.WhenAny(tcs.Task, timeoutTask);

                if (completedTask == tcs.Task)
                {
                    // HandleReceivedMessage has also passed the same frame to
                    // HandleBuddyListUpdate, so the window is refreshed as well as the caller
                    // getting the list.
                    return await tcs.Task;
                }
                else
                {
                    throw new TimeoutException("Get buddy list request timed out");
                }
            }
            finally
            {
                // Removed in finally, so handlers do not pile up across calls whether the request
                // returned, timed out or threw.
                MessageReceived -= tempHandler;
            }
        }

        /// <summary>
        /// Replaces the window's buddy list with the groups in a buddy_list frame. A frame without
        /// that key changes nothing.
        /// </summary>
        private static async Task HandleBuddyListUpdate(JObject parsedData)
        {
            var buddyList = parsedData["buddy_list"]?.ToObject<List<BuddyGroup>>();
            if (buddyList != null)
            {
                var buddyListForm = BuddyListForm.GetInstance();
                // Task.Run moves to a thread-pool thread, where InvokeRequired is true once the
                // form's handle exists, and Invoke blocks that thread until the UI thread is done.
                // Awaiting it keeps the receive loop from reading the next frame until the update
                // is applied, so updates land in arrival order.
                await Task.Run(() =>
                {
                    if (buddyListForm.InvokeRequired)
                    {
                        buddyListForm.Invoke(new Action(() =>
                        {
                            buddyListForm.UpdateBuddyList(buddyList);
                        }));
                    }
                    else
                    {
                        buddyListForm.UpdateBuddyList(buddyList);
                    }
                });
            }
        }

        /// <summary>
        /// A reply without a success key counts as failed, because the value defaults to false.
        /// </summary>
        private static async Task HandleBuddyManageResponse(JObject parsedData)
        {
            var success = parsedData["success"]?.ToObject<bool>() ?? false;
            var message = parsedData["message"]?.ToString();
            var buddyList = parsedData["buddy_list"]?.ToObject<List<BuddyGroup>>();

            Console.WriteLine($"Buddy manage operation: {(success ? "Success" : "Failed")}. Message: {message}");

            // Update the buddy list if it's included in the response
            if (success && buddyList != null)
            {
                var buddyListForm = BuddyListForm.GetInstance();
                await Task.Run(() =>
                {
                    if (buddyListForm.InvokeRequired)
                    {
                        buddyListForm.Invoke(new Action(() =>
                        {
                            buddyListForm.UpdateBuddyList(buddyList);
                        }));
                    }
                    else
                    {
                        buddyListForm.UpdateBuddyList(buddyList);
                    }
                });
                Console.WriteLine("Buddy list updated successfully after manage operation.");
            }
            else
            {
                // Failed operation - log the error
                Console.WriteLine($"Failed to update buddy list: {message}");
                // Runs on the receive path, not the UI thread. MessageBox.Show returns only when
                // the user closes it, and until then the receive loop reads no further frames. The
                // box also appears when success is true but the reply has no buddy_list.
                System.Windows.Forms.MessageBox.Show("The server couldn't complete your request.\nPlease log out and log back in and try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Only logs delivery results, with nothing changed in the UI. A missing success key counts
        /// as a failure.
        /// </summary>
        private static void HandleMessageSentResponse(JObject parsedData)
        {
            var success = parsedData["success"]?.ToObject<bool>() ?? false;
            var to = parsedData["to"]?.ToString();
            var messageId = parsedData["messageId"]?.ToString();

            Console.WriteLine($"Message delivery to {to}: {(success ? "Success" : "Failed")}");

            if (!success)
            {
                // The failure text comes from the message key, with a fixed fallback when the key
                // is missing.
                var error = parsedData["message"]?.ToString() ?? "Unknown error";
                Console.WriteLine($"Failed to deliver message: {error}");
            }
        }

        /// <summary>
        /// Returns at once from any thread; ProcessMessages writes the text later, keeping queue
        /// order, though a direct SendMessageAsync call can go out ahead of it. Messages queued
        /// before the loops start stay queued with the event signaled, so they are sent after the
        /// first connect.
        /// </summary>
        public static void EnqueueMessage(string message)
        {
            _messageQueue.Enqueue(message);
            // Set after Enqueue, so the loop it wakes is sure to find the item.
            _messageAvailable.Set();
        }

        /// <summary>
        /// Send loop: it awaits _messageAvailable with the session token, then sends the whole
        /// queue one message at a time, each send taking _sendLock. Cancellation is swallowed so
        /// the while check decides whether to go on. Any other error is logged and followed by a
        /// 1-second pause.
        /// </summary>
        private static async Task ProcessMessages()
        {
            while (_isProcessing)
            {
                try
                {
                    await _messageAvailable.WaitOneAsync(_cancellationTokenSource.Token);
                    // Drains until the queue is empty. For example, three EnqueueMessage calls
                    // before the loop wakes give one wake-up and three sends, in the order they
                    // were enqueued.
                    while (_messageQueue.TryDequeue(out var message))
                    {
                        await SendMessageAsync(message);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error in ProcessMessages: {ex.Message}");
                    await Task.Delay(1000);
                }
            }
        }

        /// <summary>
        /// Receive loop: each pass reads and handles one complete message, including its UI updates
        /// and acknowledgements, before the next read starts. ReceiveMessageAsync logs most errors
        /// itself, and the 1-second delay covers whatever still escapes it.
        /// </summary>
        private static async Task ReceiveMessages()
        {
            while (_isProcessing)
            {
                try
                {
                    await ReceiveMessageAsync();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error in ReceiveMessages: {ex.Message}");
                    await Task.Delay(1000);
                }
            }
        }

        /// <summary>
        /// Encodes the string as UTF-8 and sends it as one complete text message. When the socket
        /// is not open, the message is logged and dropped. Send errors are logged rather than
        /// thrown, so an awaiting caller is not told whether the text went out.
        /// </summary>
        public static async Task SendMessageAsync(string message)
        {
            if (_ws?.State != WebSocketState.Open)
            {
                Console.WriteLine("WebSocket is not open. Cannot send message.");
                return;
            }

            // The open check above happens before the lock is taken, so the state can change while
            // waiting. A send on a socket that is no longer open then fails and lands in the
            // catch.
            await _sendLock.WaitAsync();
            try
            {
                var bytesToSend = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
                await _ws.SendAsync(bytesToSend, WebSocketMessageType.Text, true, _cancellationTokenSource.Token);
                // Count is in bytes, not characters: "héllo" is 5 characters but 6 UTF-8 bytes.
                Console.WriteLine($"Message sent ({bytesToSend.Count} bytes)");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error sending message: {ex.Message}");
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>
        /// Collects one whole message, which may arrive in several reads, into a MemoryStream. It
        /// then either answers a close request or decodes and dispatches the text. It returns at
        /// once when the socket is not open, and it logs errors and cancellation itself.
        /// </summary>
        private static async Task ReceiveMessageAsync()
        {
            if (_ws?.State != WebSocketState.Open) return;

            // The 4096-byte buffer is reused for every read. A 10,000-byte message needs at least
            // three reads, for example 4096 + 4096 + 1808, appended in order.
            byte[] buffer = new byte[4096];

            try
            {
                using var messageStream = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await _ws.ReceiveAsync(new ArraySegment<byte>(buffer), _cancellationTokenSource.Token);
                    messageStream.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);

                // A Close frame is answered with a close of our own, which completes the
                // handshake, and nothing is dispatched for it.
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                }
                else
                {
                    // Decoding only after all reads are joined keeps intact a multi-byte UTF-8
                    // character that straddles two reads. Binary messages are decoded the same
                    // way, since only Close is checked.
                    var receivedMessage = Encoding.UTF8.GetString(messageStream.ToArray());
                    Console.WriteLine($"Raw message received ({receivedMessage.Length} characters)");
                    await HandleReceivedMessage(receivedMessage);
                }
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("WebSocket receive operation was canceled.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"WebSocket receive error: {ex.Message}");
            }
        }

        /// <summary>
        /// Dispatches one JSON message by its keys. Server replies carry a type key, while pushed
        /// events use the what, kind and task keys. Branches are tested in order and the first
        /// match wins. Anything else is logged as unhandled, and parse or handler errors are
        /// logged, not thrown, so the receive loop keeps going.
        /// </summary>
        private static async Task HandleReceivedMessage(string message)
        {
            try
            {
                var parsedData = JObject.Parse(message);
                // Logs type, or what when there is no type, so both message families show up in
                // the log.
                Console.WriteLine($"Parsed message of type: {parsedData["type"]?.ToString() ?? parsedData["what"]?.ToString()}");

                // Handle different message types
                if (parsedData["type"]?.ToString() is "authentication" or "token_refreshed" or "buddy_list")
                {
                    // A reply that a request is waiting for, handled by the registered event handlers
                    Console.WriteLine($"HandleReceivedMessage: Processing {parsedData["type"]} message");
                    // Let the MessageReceived event handlers process this message
                    MessageReceived?.Invoke(null, message);
                    // buddy_list frames are used twice. The event first lets a waiting
                    // GetBuddyList finish, and then the window is updated whether or not anyone
                    // asked for the list.
                    if (parsedData["type"]?.ToString() == "buddy_list") await HandleBuddyListUpdate(parsedData);
                }
                // Handle message sent confirmation
                else if (parsedData["type"]?.ToString() == "message_sent")
                {
                    HandleMessageSentResponse(parsedData);
                }
                // Handle error messages from server
                else if (parsedData["type"]?.ToString() == "error")
                {
                    // Server errors are only logged. No waiting request is failed by them, so such
                    // a request ends through its own timeout.
                    string errorMessage = parsedData["message"]?.ToString() ?? "Unknown error";
                    Console.WriteLine($"Received error from server: {errorMessage}");
                }
                // Handle status update event
                else if (parsedData["what"]?.ToString() == "event" &&
                         parsedData["kind"]?.ToString() == "status" &&
                         parsedData["task"]?.ToString() == "alert")
                {
                    string buddyName = parsedData["who"]?.ToString();
                    // Any job other than status_online counts as offline; a missing job key gives
                    // isOnline false.
                    bool isOnline = parsedData["job"]?.ToString() == "status_online";
                    string messageId = parsedData["messageId"]?.ToString();
                    string awayMsg = parsedData["awayMsg"]?.ToString();
                    // A missing awayStatus key counts as not away.
                    bool awayStatus = parsedData["awayStatus"]?.ToObject<bool>() ?? false;

                    Console.WriteLine($"Received status update for {buddyName}: {(isOnline ? "Online" : "Offline")}, Away: {awayStatus}, Msg: '{awayMsg}' (MessageID: {messageId})");

                    // Update the buddy's status
                    await HandleStatusUpdate(buddyName, isOnline, awayMsg, awayStatus);

                    // Send acknowledgement
                    if (!string.IsNullOrEmpty(messageId))
                    {
                        // Sent only when the server supplied a messageId, and only after
                        // HandleStatusUpdate returns. That method logs its own errors, so a failed
                        // UI update is still acknowledged.
                        await SendAcknowledgement(messageId);
                    }
                }
                // Handle incoming text message
                else if (parsedData["what"]?.ToString() == "message" &&
                         parsedData["kind"]?.ToString() == "text" &&
                         parsedData["task"]?.ToString() == "receive")
                {
                    
                    string from = parsedData["from"]?.ToString();
                    string messageText = parsedData["message"]?.ToString();
                    string messageId = parsedData["messageId"]?.ToString();

                    Console.WriteLine($"Received message from {from}: {messageText}");

                    // Handle the received message
                    await HandleReceivedTextMessage(from, messageText);

                    // Send acknowledgement
                    if (!string.IsNullOrEmpty(messageId))
                    {
                        // Likewise sent after HandleReceivedTextMessage, which logs its own
                        // errors, so a message that failed to display is still acknowledged. It
                        // waits its turn on _sendLock like any other send.
                        await SendAcknowledgement(messageId);
                    }
                }
                else if (parsedData["type"]?.ToString() == "buddy_manage")
                {
                    await HandleBuddyManageResponse(parsedData);
                }
                else if (parsedData["type"]?.ToString() == "away_status_updated")
                {
                    // Away-status replies only produce log lines; nothing in the UI changes.
                    HandleAwayStatusUpdateResponse(parsedData);
                }
                // Handle typing indicator
                else if (parsedData["what"]?.ToString() == "typing_indicator")
                {
                    string from = parsedData["from"]?.ToString();
                    // A missing typing key is read as false (not typing).
                    bool typing = parsedData["typing"]?.ToObject<bool>() ?? false;

                    Console.WriteLine($"Received typing indicator: {from} is {(typing ? "typing" : "not typing")}");

                    await HandleTypingIndicator(from, typing);
                }
                else
                {
                    Console.WriteLine("Unhandled message type received.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error handling received message: {ex.Message}");
            }
        }

        /// <summary>
        /// Updates one buddy's row in the window, then picks a sound from the two flags. Online and
        /// not away plays buddy_online. Offline and not away plays buddy_offline. Any away state
        /// plays nothing, so isOnline true with awayStatus true is silent. The sound theme is read
        /// from user settings at each update.
        /// </summary>
        private static async Task HandleStatusUpdate(string buddyName, bool isOnline, string awayMsg = null, bool awayStatus = false)
        {
            Console.WriteLine($"HandleStatusUpdate called for {buddyName}: isOnline={isOnline}, awayStatus={awayStatus}, awayMsg='{awayMsg}'");
            try
            {
                var buddyListForm = BuddyListForm.GetInstance();

                // Update the buddy's status in the UI - must be on UI thread
                await Task.Run(() =>
                {
                    // Both branches do the same work, and which one runs depends only on
                    // InvokeRequired.
                    if (buddyListForm.InvokeRequired)
                    {
                        buddyListForm.Invoke(new Action(() =>
                        {
                            buddyListForm.HandleStatusUpdate(buddyName, isOnline, awayMsg, awayStatus);

                            // Play sounds only when a buddy comes online (not when going away or returning)
                            if (isOnline && !awayStatus)
                            {
                                string soundTheme = Properties.Settings.Default.BuddyOnlineSound;
                                SoundPlayer.PlaySound("buddy_online", soundTheme);
                                Console.WriteLine($"Played buddy_online sound with theme {soundTheme} for {buddyName}");
                            }
                            // Play buddy_offline sound when a buddy signs off (not when going away)
                            else if (!isOnline && !awayStatus)
                            {
                                string soundTheme = Properties.Settings.Default.BuddyOfflineSound;
                                SoundPlayer.PlaySound("buddy_offline", soundTheme);
                                Console.WriteLine($"Played buddy_offline sound with theme {soundTheme} for {buddyName}");
                            }
                            // Don't play any sound when going away
                            else if (awayStatus)
                            {
                                Console.WriteLine($"No sound played for {buddyName} going away");
                            }
                        }));
                    }
                    else
                    {
                        // Must stay in step with the Invoke branch above, so a change to the sound
                        // rules has to be made in both places.
                        buddyListForm.HandleStatusUpdate(buddyName, isOnline, awayMsg, awayStatus);

                        // Same sound logic for the non-UI thread case
                        if (isOnline && !awayStatus)
                        {
                            string soundTheme = Properties.Settings.Default.BuddyOnlineSound;
                            SoundPlayer.PlaySound("buddy_online", soundTheme);
                            Console.WriteLine($"Played buddy_online sound with theme {soundTheme} for {buddyName}");
                        }
                        else if (!isOnline && !awayStatus)
                        {
                            string soundTheme = Properties.Settings.Default.BuddyOfflineSound;
                            SoundPlayer.PlaySound("buddy_offline", soundTheme);
                            Console.WriteLine($"Played buddy_offline sound with theme {soundTheme} for {buddyName}");
                        }
                        else if (awayStatus)
                        {
                            Console.WriteLine($"No sound played for {buddyName} going away");
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error handling status update: {ex.Message}");
            }
        }

        /// <summary>
        /// Hands an incoming text to the window, which decides how to show it. from and messageText
        /// are null when their keys were missing. Exceptions are logged, so the caller still sends
        /// the acknowledgement.
        /// </summary>
        private static async Task HandleReceivedTextMessage(string from, string messageText)
        {
            try
            {
                var buddyListForm = BuddyListForm.GetInstance();

                // Forward the message to the buddy list form
                await Task.Run(() =>
                {
                    if (buddyListForm.InvokeRequired)
                    {
                        buddyListForm.Invoke(new Action(() =>
                        {
                            buddyListForm.ReceiveMessage(from, messageText);
                        }));
                    }
                    else
                    {
                        buddyListForm.ReceiveMessage(from, messageText);
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error handling received text message: {ex.Message}");
            }
        }

        /// <summary>
        /// Logs an away_status_updated reply. On success it reads the message key, on failure the
        /// error key, each with its own fallback. An exception here is logged and does not reach
        /// the dispatcher.
        /// </summary>
        private static void HandleAwayStatusUpdateResponse(JObject parsedData)
        {
            try
            {
                var success = parsedData["success"]?.ToObject<bool>() ?? false;
                var away = parsedData["away"]?.ToObject<bool>() ?? false;
                var message = parsedData["message"]?.ToString() ?? "";

                if (success)
                {
                    Console.WriteLine($"Away status updated successfully: {(away ? "Away" : "Available")} - {message}");
                }
                else
                {
                    string error = parsedData["error"]?.ToString() ?? "Unknown error";
                    Console.WriteLine($"Failed to update away status: {error}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error handling away status update response: {ex.Message}");
            }
        }

        /// <summary>
        /// Passes one sender's typing flag to the window using the same Task.Run and Invoke
        /// pattern, so the receive loop waits for the update.
        /// </summary>
        private static async Task HandleTypingIndicator(string from, bool typing)
        {
            try
            {
                var buddyListForm = BuddyListForm.GetInstance();

                // Update the UI to show typing status
                await Task.Run(() =>
                {
                    if (buddyListForm.InvokeRequired)
                    {
                        buddyListForm.Invoke(new Action(() =>
                        {
                            buddyListForm.HandleTypingIndicator(from, typing);
                        }));
                    }
                    else
                    {
                        buddyListForm.HandleTypingIndicator(from, typing);
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error handling typing indicator: {ex.Message}");
            }
        }

        /// <summary>
        /// Tells the server that a pushed message with this id was handled, using a small
        /// type=acknowledgement object. It goes out directly rather than through the queue. When
        /// the socket is closed, SendMessageAsync drops it and the log line below still prints.
        /// </summary>
        private static async Task SendAcknowledgement(string messageId)
        {
            if (string.IsNullOrEmpty(messageId))
            {
                Console.WriteLine("Not sending acknowledgement for empty messageId");
                return;
            }

            var acknowledgement = new JObject
            {
                ["type"] = "acknowledgement",
                ["messageId"] = messageId
            };
            await SendMessageAsync(acknowledgement.ToString());
            Console.WriteLine($"Sent acknowledgement for MessageID: {messageId}");
        }

        /// <summary>
        /// True only while the socket is open. It is false when the socket is null, connecting,
        /// closing or closed.
        /// </summary>
        public static bool IsConnected => _ws?.State == WebSocketState.Open;

        /// <summary>
        /// On success CorrectCasingUsername is filled, and on failure ErrorMessage is; the other
        /// property stays null.
        /// </summary>
        public class AuthenticationResult
        {
            public bool Success { get; set; }
            public string CorrectCasingUsername { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Connects if needed, sends the screenname and password, and waits up to 30 seconds for an
        /// authentication reply. Every failure comes back as Success = false with a message rather
        /// than an exception: no connection, a refusal, a bad reply, a timeout or any other
        /// exception. On success the reply handler sets up the token, any buddy list and the
        /// refresh timer before this method returns.
        /// </summary>
        public static async Task<AuthenticationResult> AuthenticateAsync(string username, string password)
        {
            Console.WriteLine("Starting authentication process...");

            // First attempt to connect
            if (!await ConnectAsync())
            {
                Console.WriteLine("Failed to connect to WebSocket server. Authentication aborted.");
                return new AuthenticationResult
                {
                    Success = false,
                    ErrorMessage = "Unable to connect to server. Please check your internet connection and firewall settings."
                };
            }

            Console.WriteLine($"WebSocket connection state: {_ws?.State}");
            Console.WriteLine($"Processing state: {_isProcessing}");
            // Counts current subscribers for the log; ?. turns an event with no subscribers into
            // 0.
            Console.WriteLine($"MessageReceived subscribers: {MessageReceived?.GetInvocationList()?.Length ?? 0}");

            var authRequest = new JObject
            {
                ["type"] = "authenticate",
                ["screenname"] = username,
                ["password"] = password
            };

            // Wait for the auth response with timeout
            var tcs = new TaskCompletionSource<AuthenticationResult>();

            // Set up temporary handler for this request only (not for other message types)
            EventHandler<string>? tempHandler = null;
            // Runs on the receive loop's thread for each authentication, token_refreshed or
            // buddy_list frame while subscribed. Only authentication frames settle the result.
            tempHandler = (sender, message) =>
            {
                try
                {
                    Console.WriteLine("Received message during auth");
                    var parsedData = JObject.Parse(message);
                    string? messageType = parsedData["type"]?.ToString();
                    Console.WriteLine($"Message type: {messageType}");

                    // Only handle authentication-specific messages
                    if (messageType == "authentication")
                    {
                        var success = parsedData["success"]?.ToObject<bool>() ?? false;
                        Console.WriteLine($"Authentication response - Success: {success}");

                        if (success)
                        {
                            // The token is stored before the result is set, so the buddy and away
                            // requests can use it as soon as AuthenticateAsync returns.
                            Globals.globalToken = parsedData["token"]?.ToString();
                            // The server's spelling of the screenname wins, and the typed name is
                            // used only when the reply lacks one. For example, a name typed all in
                            // lowercase comes back in the server's capitalization.
                            string? correctUsername = parsedData["screenname"]?.ToString() ?? username;
                            Console.WriteLine($"Authentication successful. Username: {correctUsername}");

                            // Store buddy list for later use if available
                            Globals.PendingBuddyListUpdate = parsedData["buddy_list"]?.ToObject<List<WebSocketManager.BuddyGroup>>();

                            // Start token refresh timer after successful login
                            StartTokenRefreshTimer();

                            Console.WriteLine("Setting success result...");
                            bool setResult = tcs.TrySetResult(new AuthenticationResult
                            {
                                Success = true,
                                CorrectCasingUsername = correctUsername
                            });
                            Console.WriteLine($"TrySetResult returned: {setResult}");
                        }
                        else
                        {
                            // The error text comes from message, then from error, then from a
                            // fixed fallback. For example, {"success":false,"error":"x"} yields
                            // "x".
                            string? error = parsedData["message"]?.ToString();
                            if (error == null)
                            {
                                error = parsedData["error"]?.ToString() ?? "Unknown authentication error";
                            }
                            Console.WriteLine($"Authentication failed. Error: {error}");
                            bool setResult = tcs.TrySetResult(new AuthenticationResult
                            {
                                Success = false,
                                ErrorMessage = error
                            });
                            Console.WriteLine($"TrySetResult returned: {setResult}");
                        }
                    }
                    else
                    {
                        // For non-auth messages, just log and let the normal message handling process it
                        Console.WriteLine($"Ignoring non-authentication message during auth: {messageType}");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error parsing authentication response: {ex.Message}\nMessage: {message}");
                    // Any exception in the handler settles the wait as a failure instead of
                    // leaving it to time out. Examples are a buddy_list that does not fit
                    // BuddyGroup or a success value that cannot become a bool.
                    tcs.TrySetResult(new AuthenticationResult { Success = false, ErrorMessage = "Error parsing server response" });
                }
            };

            // Subscribed before the request is sent, so the reply cannot slip past unseen.
            MessageReceived += tempHandler;

            try
            {
                Console.WriteLine("Sending authentication request...");
                await SendMessageAsync(authRequest.ToString());
                Console.WriteLine("Authentication request sent, waiting for response...");

                // Wait for response with timeout (longer for resource constrained environments)
                var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
                // Whichever finishes first decides the outcome. A timeout returns a failure result
                // rather than throwing, unlike GetBuddyList.
                var completedTask = await Task.WhenAny(tcs.Task, timeoutTask);

                if (completedTask == tcs.Task)
                {
                    Console.WriteLine("Authentication completed before timeout");
                    AuthenticationResult result = await tcs.Task;
                    Console.WriteLine($"Final authentication result: Success={result.Success}, Message={result.ErrorMessage}");
                    return result;
                }
                else
                {
                    Console.WriteLine("Authentication timed out after 30 seconds");
                    return new AuthenticationResult
                    {
                        Success = false,
                        ErrorMessage = "Authentication timed out after 30 seconds. Please check your internet connection and try again."
                    };
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception during authentication: {ex.Message}");
                return new AuthenticationResult { Success = false, ErrorMessage = "Unexpected error during authentication" };
            }
            finally
            {
                MessageReceived -= tempHandler;
            }
        }

        /// <summary>
        /// Sends a buddy add event with the buddy, the target group, a UTC timestamp in ISO 8601
        /// round-trip form ending in Z, and the stored screenname and token. It does not wait for a
        /// reply. It throws ArgumentException before sending anything when any of the four strings
        /// is null or empty.
        /// </summary>
        public static async Task AddBuddy(string buddyName, string groupName)
        {
            if (string.IsNullOrEmpty(buddyName) || string.IsNullOrEmpty(groupName) ||
                string.IsNullOrEmpty(Globals.globalUsername) || string.IsNullOrEmpty(Globals.globalToken))
            {
                throw new ArgumentException("Invalid parameters for adding buddy.");
            }

            var request = new JObject
            {
                ["what"] = "event",
                ["kind"] = "buddy",
                ["task"] = "manage",
                ["job"] = "add",
                ["who"] = buddyName,
                ["where"] = groupName,
                ["timestamp"] = DateTime.UtcNow.ToString("o"),
                ["user"] = Globals.globalUsername,
                ["token"] = Globals.globalToken
            };

            await SendMessageAsync(request.ToString());
        }

        /// <summary>
        /// Same shape and checks as AddBuddy with job set to remove; the group is required for
        /// removal too.
        /// </summary>
        public static async Task RemoveBuddy(string buddyName, string groupName)
        {
            if (string.IsNullOrEmpty(buddyName) || string.IsNullOrEmpty(groupName) ||
                string.IsNullOrEmpty(Globals.globalUsername) || string.IsNullOrEmpty(Globals.globalToken))
            {
                throw new ArgumentException("Invalid parameters for removing buddy.");
            }

            var request = new JObject
            {
                ["what"] = "event",
                ["kind"] = "buddy",
                ["task"] = "manage",
                ["job"] = "remove",
                ["who"] = buddyName,
                ["where"] = groupName,
                ["timestamp"] = DateTime.UtcNow.ToString("o"),
                ["user"] = Globals.globalUsername,
                ["token"] = Globals.globalToken
            };

            await SendMessageAsync(request.ToString());
        }

        /// <summary>
        /// Group events omit the who key and carry the group name in where. The same four-way check
        /// on empty strings applies.
        /// </summary>
        public static async Task AddGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName) ||
                string.IsNullOrEmpty(Globals.globalUsername) || string.IsNullOrEmpty(Globals.globalToken))
            {
                throw new ArgumentException("Invalid parameters for adding group.");
            }

            var request = new JObject
            {
                ["what"] = "event",
                ["kind"] = "group",
                ["task"] = "manage",
                ["job"] = "add",
                ["where"] = groupName,
                ["timestamp"] = DateTime.UtcNow.ToString("o"),
                ["user"] = Globals.globalUsername,
                ["token"] = Globals.globalToken
            };

            await SendMessageAsync(request.ToString());
        }

        /// <summary>
        /// Mirror of AddGroup with job set to remove. Like the buddy calls, it returns once the
        /// frame is sent, or once SendMessageAsync drops it on a closed socket.
        /// </summary>
        public static async Task RemoveGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName) ||
                string.IsNullOrEmpty(Globals.globalUsername) || string.IsNullOrEmpty(Globals.globalToken))
            {
                throw new ArgumentException("Invalid parameters for removing group.");
            }

            var request = new JObject
            {
                ["what"] = "event",
                ["kind"] = "group",
                ["task"] = "manage",
                ["job"] = "remove",
                ["where"] = groupName,
                ["timestamp"] = DateTime.UtcNow.ToString("o"),
                ["user"] = Globals.globalUsername,
                ["token"] = Globals.globalToken
            };

            await SendMessageAsync(request.ToString());
        }

        //===================================================
        // MESSAGE HANDLING
        //===================================================

        public static async void SendMessageToBuddy(string buddyName, string message)
        {
            // Only buddyName and message are checked here. The from and token values come from
            // Globals as they stand. Being async void, it hands the caller no Task to await or
            // observe.
            if (string.IsNullOrEmpty(buddyName) || string.IsNullOrEmpty(message))
            {
                throw new ArgumentException("Invalid parameters for sending message.");
            }

            var request = new JObject
            {
                ["what"] = "message",
                ["kind"] = "text",
                ["task"] = "send",
                ["job"] = "msg_buddy",
                ["to"] = buddyName,
                ["from"] = Globals.globalUsername,
                ["message"] = message,
                ["timestamp"] = DateTime.UtcNow.ToString("o"),
                ["token"] = Globals.globalToken
            };

            await SendMessageAsync(request.ToString());
        }

        //===================================================
        // AWAY STATUS
        //===================================================

        public static async Task SendAwayStatus(bool isAway, string awayMessage)
        {
            // Throws InvalidOperationException when no screenname or token is stored. A null
            // awayMessage is sent as an empty string, and away goes out as a JSON boolean.
            if (string.IsNullOrEmpty(Globals.globalUsername) || string.IsNullOrEmpty(Globals.globalToken))
            {
                throw new InvalidOperationException("User not authenticated");
            }

            var awayUpdateRequest = new JObject
            {
                ["what"] = "away_status",
                ["user"] = Globals.globalUsername,
                ["away"] = isAway,
                ["message"] = awayMessage ?? "",
                ["token"] = Globals.globalToken,
                ["timestamp"] = DateTime.UtcNow.ToString("o")
            };

            await SendMessageAsync(awayUpdateRequest.ToString());
            Console.WriteLine($"Sent away status: {(isAway ? "Away" : "Available")} - {awayMessage}");
        }

        /// <summary>
        /// Replaces any existing refresh timer, so logging in again restarts the 20-hour count
        /// instead of adding a second timer. The first refresh comes 20 hours after login, then
        /// every 20 hours.
        /// </summary>
        private static void StartTokenRefreshTimer()
        {
            _tokenRefreshTimer?.Dispose();
            _tokenRefreshTimer = new System.Threading.Timer(async _ =>
            {
                // RefreshTokenAsync catches its own exceptions. That matters because this async
                // lambda returns void, so nothing would observe an exception that escaped it.
                await RefreshTokenAsync();
            }, null, TimeSpan.FromHours(20), TimeSpan.FromHours(20));
            Console.WriteLine("Token refresh timer started (will refresh every 20 hours)");
        }

        /// <summary>
        /// Sends refresh_token with the current token and waits up to 10 seconds for a
        /// token_refreshed reply. On success the new token replaces Globals.globalToken. A failure
        /// or timeout keeps the old token and is only logged, with no retry before the next 20-hour
        /// tick.
        /// </summary>
        private static async Task RefreshTokenAsync()
        {
            if (string.IsNullOrEmpty(Globals.globalToken))
            {
                Console.WriteLine("No token to refresh");
                return;
            }

            try
            {
                Console.WriteLine("Refreshing authentication token...");

                var refreshRequest = new JObject
                {
                    ["type"] = "refresh_token",
                    ["token"] = Globals.globalToken
                };

                // Wait for the refresh response
                var tcs = new TaskCompletionSource<bool>();

                EventHandler<string>? tempHandler = null;
                // Sees every authentication, token_refreshed and buddy_list frame while
                // subscribed, and acts only on token_refreshed.
                tempHandler = (sender, message) =>
                {
                    try
                    {
                        var parsedData = JObject.Parse(message);
                        if (parsedData["type"]?.ToString() == "token_refreshed")
                        {
                            if (parsedData["success"]?.ToObject<bool>() ?? false)
                            {
                                // A success reply without a token key sets the stored token to
                                // null.
                                Globals.globalToken = parsedData["token"]?.ToString();
                                Console.WriteLine("Token refreshed successfully");
                                tcs.TrySetResult(true);
                            }
                            else
                            {
                                Console.WriteLine($"Token refresh failed: {parsedData["message"]?.ToString() ?? "Unknown error"}");
                                tcs.TrySetResult(false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Error parsing token refresh response: {ex.Message}");
                        tcs.TrySetResult(false);
                    }
                };

                MessageReceived += tempHandler;

                try
                {
                    await SendMessageAsync(refreshRequest.ToString());

                    var timeoutTask = Task.Delay(TimeSpan.FromSeconds(10));
                    var completedTask = await Task.WhenAny(tcs.Task, timeoutTask);

                    // Only the timeout is reported here. The handler has already logged success
                    // and failure, and the bool result is not read.
                    if (completedTask != tcs.Task)
                    {
                        Console.WriteLine("Token refresh timed out");
                    }
                }
                finally
                {
                    // Removed in finally, whether the wait ended in a reply, a timeout or an
                    // exception from the send.
                    MessageReceived -= tempHandler;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error refreshing token: {ex.Message}");
            }
        }
    }
}
