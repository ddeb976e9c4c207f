// Stand-in for the chat service that Retro Instant Messenger signs on to, and for its update
// service. It is not the real service: accounts come from a JSON file and every change made while
// it runs lives in memory only.
//
//   dotnet ChatServer.dll --urls http://127.0.0.1:5080 --accounts accounts.json [--latest-version 1.4.0.11]
//
// One WebSocket endpoint, /ws, speaks the JSON messages that WebSocketManager sends and reads, one
// text frame per message. GET /api/latest-version.json and GET /download/RetroIM.msi answer the
// update check.
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var chat = new Chat(builder.Configuration["accounts"] ?? Path.Combine(AppContext.BaseDirectory, "accounts.json"));
// The default is the client's own version (AppVersion.FullVersion), so no update is offered.
string latestVersion = builder.Configuration["latest-version"] ?? "1.4.0.10";

app.UseWebSockets();
app.Map("/ws", async context =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        return;
    }
    await chat.Serve(await context.WebSockets.AcceptWebSocketAsync());
});
app.MapGet("/api/latest-version.json", () => Results.Json(new Dictionary<string, string>
{
    ["version"] = latestVersion,
    ["release_notes"] = $"Version {latestVersion} of the stand-in update service."
}));
app.MapGet("/download/RetroIM.msi", () => Results.File(Encoding.UTF8.GetBytes($"placeholder installer {latestVersion}\n"), "application/octet-stream", "RetroIM.msi"));
app.Run();

class Account
{
    public string Screenname { get; set; }
    public string Password { get; set; }
    public List<Group> Groups { get; set; } = new();
    public bool Away { get; set; }
    public string AwayMsg { get; set; } = "";
    public DateTime LastSeen { get; set; }
    public Connection Connection { get; set; }
}

class Group
{
    public string Name { get; set; }
    public List<string> Buddies { get; set; } = new();
}

class Connection
{
    public WebSocket Socket { get; init; }
    public SemaphoreSlim SendLock { get; } = new(1, 1);
    public Account User { get; set; }
    public string Token { get; set; }
}

class Chat
{
    private readonly object gate = new();
    private readonly Dictionary<string, Account> accounts = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Deliveries not yet acknowledged, by recipient; sent again at their next sign-on.</summary>
    private readonly Dictionary<string, List<JsonObject>> undelivered = new(StringComparer.OrdinalIgnoreCase);

    public Chat(string accountsFile)
    {
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        foreach (var account in JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(accountsFile), options))
        {
            accounts[account.Screenname] = account;
        }
    }

    public async Task Serve(WebSocket socket)
    {
        var connection = new Connection { Socket = socket };
        var buffer = new byte[8192];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                using var frame = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    frame.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
                }
                JsonObject request;
                try
                {
                    request = JsonNode.Parse(frame.ToArray())?.AsObject();
                }
                catch (JsonException)
                {
                    request = null;
                }
                bool signedOn = connection.User != null;
                await Send(Handle(connection, request ?? new JsonObject()));
                if (!signedOn && connection.User != null)
                {
                    // Queued messages follow the sign-on reply a moment later, once the client
                    // has opened its buddy list to show them in.
                    _ = Task.Delay(TimeSpan.FromSeconds(2)).ContinueWith(_ => Send(Undelivered(connection)));
                }
            }
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            await Send(SignOff(connection));
        }
    }

    private static JsonObject Error(string message) => new() { ["type"] = "error", ["message"] = message };

    private static string NewId() => Guid.NewGuid().ToString("N");

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

    /// <summary>Handles one request and returns the frames to send, in order, with their sockets.</summary>
    private List<(Connection, JsonObject)> Handle(Connection connection, JsonObject request)
    {
        var outgoing = new List<(Connection, JsonObject)>();
        string type = (string)request["type"] ?? (string)request["what"] ?? (string)request["action"];
        lock (gate)
        {
            if (type == "authenticate")
            {
                outgoing.AddRange(SignOff(connection));
                outgoing.AddRange(Authenticate(connection, (string)request["screenname"], (string)request["password"]));
                return outgoing;
            }
            if (type == "acknowledgement")
            {
                if (connection.User != null && undelivered.TryGetValue(connection.User.Screenname, out var pending))
                {
                    pending.RemoveAll(m => (string)m["messageId"] == (string)request["messageId"]);
                }
                return outgoing;
            }
            if (connection.User == null || (string)request["token"] != connection.Token)
            {
                outgoing.Add((connection, Error("Not signed on, or the token is not valid.")));
                return outgoing;
            }

            var user = connection.User;
            switch (type)
            {
                case "get_buddy_list":
                    outgoing.Add((connection, new JsonObject { ["type"] = "buddy_list", ["buddy_list"] = BuddyList(user) }));
                    break;
                case "refresh_token":
                    connection.Token = NewToken();
                    outgoing.Add((connection, new JsonObject { ["type"] = "token_refreshed", ["success"] = true, ["token"] = connection.Token }));
                    break;
                case "event" when (string)request["task"] == "manage":
                    string failure = Manage(user, (string)request["kind"], (string)request["job"], (string)request["who"], (string)request["where"]);
                    outgoing.Add((connection, new JsonObject
                    {
                        ["type"] = "buddy_manage",
                        ["success"] = failure == null,
                        ["message"] = failure ?? "Done.",
                        ["buddy_list"] = BuddyList(user)
                    }));
                    break;
                case "message" when (string)request["task"] == "send":
                    outgoing.AddRange(SendText(connection, (string)request["to"], (string)request["message"]));
                    break;
                case "away_status":
                    user.Away = (bool?)request["away"] ?? false;
                    user.AwayMsg = user.Away ? (string)request["message"] ?? "" : "";
                    outgoing.Add((connection, new JsonObject
                    {
                        ["type"] = "away_status_updated",
                        ["success"] = true,
                        ["away"] = user.Away,
                        ["message"] = user.AwayMsg
                    }));
                    outgoing.AddRange(StatusAlerts(user));
                    break;
                case "typing_indicator":
                    if (accounts.TryGetValue((string)request["to"] ?? "", out var recipient) && recipient.Connection != null)
                    {
                        outgoing.Add((recipient.Connection, new JsonObject
                        {
                            ["what"] = "typing_indicator",
                            ["from"] = user.Screenname,
                            ["typing"] = (bool?)request["typing"] ?? false
                        }));
                    }
                    break;
                default:
                    outgoing.Add((connection, Error($"Unknown request: {type}")));
                    break;
            }
        }
        return outgoing;
    }

    private List<(Connection, JsonObject)> Authenticate(Connection connection, string screenname, string password)
    {
        var outgoing = new List<(Connection, JsonObject)>();
        if (!accounts.TryGetValue(screenname ?? "", out var user) || user.Password != password)
        {
            outgoing.Add((connection, new JsonObject
            {
                ["type"] = "authentication",
                ["success"] = false,
                ["message"] = "Incorrect screen name or password."
            }));
            return outgoing;
        }

        // A second sign-on of the same name takes over from the first connection.
        if (user.Connection != null)
        {
            user.Connection.User = null;
            user.Connection.Token = null;
        }
        connection.User = user;
        connection.Token = NewToken();
        user.Connection = connection;
        user.Away = false;
        user.AwayMsg = "";
        outgoing.Add((connection, new JsonObject
        {
            ["type"] = "authentication",
            ["success"] = true,
            ["token"] = connection.Token,
            ["screenname"] = user.Screenname,
            ["buddy_list"] = BuddyList(user)
        }));
        outgoing.AddRange(StatusAlerts(user));
        return outgoing;
    }

    /// <summary>The messages the connection's user has not acknowledged yet.</summary>
    public List<(Connection, JsonObject)> Undelivered(Connection connection)
    {
        lock (gate)
        {
            return connection.User != null && undelivered.TryGetValue(connection.User.Screenname, out var pending)
                ? pending.Select(message => (connection, (JsonObject)message.DeepClone())).ToList()
                : new List<(Connection, JsonObject)>();
        }
    }

    /// <summary>Takes the connection's user offline and tells those who list them.</summary>
    private List<(Connection, JsonObject)> SignOff(Connection connection)
    {
        lock (gate)
        {
            var user = connection.User;
            connection.User = null;
            connection.Token = null;
            if (user == null || user.Connection != connection)
            {
                return new List<(Connection, JsonObject)>();
            }
            user.Connection = null;
            user.Away = false;
            user.AwayMsg = "";
            user.LastSeen = DateTime.UtcNow;
            return StatusAlerts(user);
        }
    }

    private List<(Connection, JsonObject)> StatusAlerts(Account user)
    {
        return accounts.Values
            .Where(watcher => watcher.Connection != null && watcher != user && Lists(watcher, user.Screenname))
            .Select(watcher => (watcher.Connection, new JsonObject
            {
                ["what"] = "event",
                ["kind"] = "status",
                ["task"] = "alert",
                ["job"] = user.Connection != null ? "status_online" : "status_offline",
                ["who"] = user.Screenname,
                ["awayStatus"] = user.Away,
                ["awayMsg"] = user.AwayMsg,
                ["messageId"] = NewId()
            }))
            .ToList();
    }

    private static bool Lists(Account watcher, string screenname) =>
        watcher.Groups.Any(g => g.Buddies.Contains(screenname, StringComparer.OrdinalIgnoreCase));

    private JsonArray BuddyList(Account user)
    {
        var groups = new JsonArray();
        foreach (var group in user.Groups)
        {
            var buddies = new JsonArray();
            foreach (var name in group.Buddies)
            {
                var buddy = accounts[name];
                buddies.Add(new JsonObject
                {
                    ["screenname"] = buddy.Screenname,
                    ["online"] = buddy.Connection != null,
                    ["lastSeen"] = buddy.Connection != null ? DateTime.UtcNow : buddy.LastSeen,
                    ["awayMsg"] = buddy.AwayMsg,
                    ["awayStatus"] = buddy.Away
                });
            }
            groups.Add(new JsonObject { ["groupName"] = group.Name, ["buddies"] = buddies });
        }
        return groups;
    }

    /// <summary>Changes the user's list; returns null on success, else why it failed.</summary>
    private string Manage(Account user, string kind, string job, string who, string where)
    {
        var group = user.Groups.FirstOrDefault(g => string.Equals(g.Name, where, StringComparison.OrdinalIgnoreCase));
        if (string.IsNullOrEmpty(where))
        {
            return "No group was given.";
        }
        if (kind == "group" && job == "add")
        {
            if (group != null)
            {
                return $"The group {where} already exists.";
            }
            user.Groups.Add(new Group { Name = where });
            return null;
        }
        if (kind == "group" && job == "remove")
        {
            return group != null && user.Groups.Remove(group) ? null : $"There is no group {where}.";
        }
        if (kind == "buddy" && job == "add")
        {
            if (!accounts.TryGetValue(who ?? "", out var buddy))
            {
                return $"There is no screen name {who}.";
            }
            if (group == null)
            {
                group = new Group { Name = where };
                user.Groups.Add(group);
            }
            if (group.Buddies.Contains(buddy.Screenname, StringComparer.OrdinalIgnoreCase))
            {
                return $"{buddy.Screenname} is already in {group.Name}.";
            }
            group.Buddies.Add(buddy.Screenname);
            return null;
        }
        if (kind == "buddy" && job == "remove")
        {
            return group != null && group.Buddies.RemoveAll(b => string.Equals(b, who, StringComparison.OrdinalIgnoreCase)) > 0
                ? null
                : $"{who} is not in {where}.";
        }
        return $"Unknown request: {kind} {job}.";
    }

    private List<(Connection, JsonObject)> SendText(Connection connection, string to, string text)
    {
        var outgoing = new List<(Connection, JsonObject)>();
        string messageId = NewId();
        if (!accounts.TryGetValue(to ?? "", out var recipient))
        {
            outgoing.Add((connection, new JsonObject
            {
                ["type"] = "message_sent",
                ["success"] = false,
                ["to"] = to,
                ["messageId"] = messageId,
                ["message"] = $"There is no screen name {to}."
            }));
            return outgoing;
        }

        var delivery = new JsonObject
        {
            ["what"] = "message",
            ["kind"] = "text",
            ["task"] = "receive",
            ["from"] = connection.User.Screenname,
            ["message"] = text,
            ["messageId"] = messageId,
            ["timestamp"] = DateTime.UtcNow.ToString("o")
        };
        if (!undelivered.TryGetValue(recipient.Screenname, out var pending))
        {
            undelivered[recipient.Screenname] = pending = new List<JsonObject>();
        }
        pending.Add(delivery);
        outgoing.Add((connection, new JsonObject
        {
            ["type"] = "message_sent",
            ["success"] = true,
            ["to"] = recipient.Screenname,
            ["messageId"] = messageId
        }));
        if (recipient.Connection != null)
        {
            outgoing.Add((recipient.Connection, (JsonObject)delivery.DeepClone()));
        }
        return outgoing;
    }

    private static async Task Send(List<(Connection Connection, JsonObject Message)> outgoing)
    {
        foreach (var (connection, message) in outgoing)
        {
            await connection.SendLock.WaitAsync();
            try
            {
                if (connection.Socket.State == WebSocketState.Open)
                {
                    await connection.Socket.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                connection.SendLock.Release();
            }
        }
    }
}
