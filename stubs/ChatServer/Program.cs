// Stands in for the chat server that the client talks to, which can't be had here: a small
// in-memory server written from the client's own requests. TCP, UTF-8, one JSON object per line
// in each direction. Start: dotnet run --project stubs/ChatServer -- [PORT] [--force-password-change]
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

int port = args.FirstOrDefault(a => !a.StartsWith("--")) is string portArg ? int.Parse(portArg) : 5000;
bool forcePasswordChange = args.Contains("--force-password-change");

var state = new object();
var accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase)
{
    ["system"] = new Account { Nickname = "system", DisplayName = "Система", Role = "system" }
};
var messages = new List<Message>();
var connections = new List<Connection>();

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"Chat server listening on 127.0.0.1:{port}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

async Task Serve(TcpClient client)
{
    var stream = client.GetStream();
    var reader = new StreamReader(stream, Encoding.UTF8);
    var conn = new Connection { Writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true } };
    lock (state) connections.Add(conn);
    try
    {
        string line;
        while ((line = await reader.ReadLineAsync()) != null)
        {
            var request = JObject.Parse(line);
            lock (state) Handle(conn, request);
        }
    }
    catch (Exception) { }
    finally
    {
        lock (state) connections.Remove(conn);
        client.Close();
    }
}

void Handle(Connection conn, JObject request)
{
    var type = (string)request["type"];
    if (conn.User == null && type != "register" && type != "login")
    {
        Send(conn, new { type = "request_error", reason = "Запрос до входа в аккаунт отклонён (exploit)." });
        return;
    }
    var me = conn.User == null ? null : accounts[conn.User];
    switch (type)
    {
        case "register":
        {
            var nickname = (string)request["nickname"];
            if (accounts.ContainsKey(nickname))
            {
                Send(conn, new { type = "register_fail", reason = "Этот ник уже занят." });
                break;
            }
            accounts[nickname] = new Account
            {
                Nickname = nickname, DisplayName = (string)request["display_name"], Password = (string)request["password"],
                Role = "user", MustChangePassword = forcePasswordChange
            };
            messages.Add(new Message("system", nickname, "Добро пожаловать!", DateTime.Now.ToString("HH:mm")));
            Send(conn, new { type = "register_success" });
            break;
        }
        case "login":
        {
            if (!accounts.TryGetValue((string)request["nickname"] ?? "", out var account) || account.Role == "system"
                || account.Password != (string)request["password"])
            {
                Send(conn, new { type = "login_fail", reason = "Неверный ник или пароль." });
                break;
            }
            conn.User = account.Nickname;
            Send(conn, new
            {
                type = "login_success", nickname = account.Nickname, displayName = account.DisplayName,
                avatar_base64 = account.AvatarBase64, force_password_change = account.MustChangePassword
            });
            break;
        }
        case "get_dialogs":
        {
            var dialogs = messages.Where(m => m.From == me.Nickname || m.To == me.Nickname)
                .Select(m => m.From == me.Nickname ? m.To : m.From).Distinct().Select(n => Card(accounts[n])).ToList();
            Send(conn, new { type = "dialog_list", dialogs });
            break;
        }
        case "search":
        {
            var query = (string)request["query"] ?? "";
            var users = accounts.Values.Where(a => a != me && (a.Nickname.Contains(query, StringComparison.OrdinalIgnoreCase)
                || a.DisplayName.Contains(query, StringComparison.OrdinalIgnoreCase))).Select(Card).ToList();
            Send(conn, new { type = "search_result", users });
            break;
        }
        case "get_history":
        {
            var partner = (string)request["partner"];
            var history = messages.Where(m => (m.From == me.Nickname && m.To == partner) || (m.From == partner && m.To == me.Nickname))
                .Select(View).ToList();
            Send(conn, new { type = "chat_history", messages = history });
            break;
        }
        case "send_message":
        {
            if (!accounts.TryGetValue((string)request["recipient"] ?? "", out var recipient)) break;
            if (recipient.Role == "system")
            {
                Send(conn, new { type = "request_error", reason = "Писать системе нельзя (exploit)." });
                break;
            }
            var message = new Message(me.Nickname, recipient.Nickname, (string)request["content"], DateTime.Now.ToString("HH:mm"));
            messages.Add(message);
            foreach (var c in connections.Where(c => c.User == recipient.Nickname))
                Send(c, new { type = "private_message", message = View(message) });
            break;
        }
        case "get_profile":
        {
            if (accounts.TryGetValue((string)request["nickname"] ?? "", out var user))
                Send(conn, new { type = "profile_data", profile = new { user.DisplayName, Usernames = new[] { user.Nickname }, user.AvatarBase64, user.Role } });
            break;
        }
        case "change_display_name":
            me.DisplayName = (string)request["display_name"];
            Broadcast(new { type = "display_name_changed", nickname = me.Nickname, newDisplayName = me.DisplayName });
            break;
        case "change_avatar":
            me.AvatarBase64 = (string)request["base64"];
            Broadcast(new { type = "avatar_changed", nickname = me.Nickname, new_avatar_base64 = me.AvatarBase64 });
            break;
        case "force_password_update":
            me.Password = (string)request["new_password"];
            me.MustChangePassword = false;
            break;
    }
}

object Card(Account a) => new { a.Nickname, a.DisplayName, a.AvatarBase64, a.Role };

object View(Message m) => new { Author = accounts[m.From].DisplayName, AuthorUsername = m.From, m.Content, m.Timestamp };

void Broadcast(object data)
{
    foreach (var c in connections.Where(c => c.User != null)) Send(c, data);
}

void Send(Connection conn, object data)
{
    try { conn.Writer.WriteLine(JsonConvert.SerializeObject(data)); }
    catch (Exception) { }
}

class Account
{
    public string Nickname, DisplayName, Password, AvatarBase64, Role;
    public bool MustChangePassword;
}

record Message(string From, string To, string Content, string Timestamp);

class Connection
{
    public StreamWriter Writer;
    public string User;
}
