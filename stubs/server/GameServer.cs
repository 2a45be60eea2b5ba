// Stand-in for the game's servers (ranking, support, exchange, black-package check, cross-promotion list), absent here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using System.Threading;

public class GameServer
{
    public const int SupportPointsPerExchange = 30;

    class Player
    {
        public int userId, bestScore, bestScoreLevel = 1, supportNum, supportPoints, dev = 3;
        public string userName = "";
        public bool joined;   // only players who joined (op 1) are in the ranking
    }

    readonly Dictionary<int, Player> _players = new Dictionary<int, Player>();
    int _nextId = 1;
    HttpListener _listener;
    Thread _thread;
    static byte[] _png;
    static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.Create(UnicodeRanges.All) };

    public int Port { get; private set; }
    // The body of gw24.jsp: "2" means black package.
    public string BlackPackageAnswer { get; set; }
    // The version code answered by the sync (op 2); the game (1.0.0, code 10000) shows
    // VersionBlockView when it is more than 1 above its own.
    public int Version { get; set; } = 10000;
    // The support points each new player starts with (earned otherwise by supporting others, op 5).
    public int StartSupportPoints { get; set; }
    // Where one line per request goes (null: nowhere).
    public TextWriter Log { get; set; }

    // Port 0 picks a free port (read it back from Port after Start).
    public GameServer(int port, string blackPackageAnswer = "1")
    {
        Port = port;
        BlackPackageAnswer = blackPackageAnswer;
    }

    public void Start()
    {
        if (Port == 0) {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        _listener = new HttpListener();
        _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        _listener.Start();
        _thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
        _thread.Start();
    }

    public void Stop()
    {
        if (_listener == null) return;
        _listener.Close();
        _listener = null;
        _thread.Join(2000);
    }

    void Loop()
    {
        HttpListener listener = _listener;
        while (true) {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); } catch (Exception) { return; }   // closed by Stop
            try { Handle(ctx); } catch (Exception e) {
                if (Log != null) Log.WriteLine("[server] error: " + e.Message);
                try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { }
            }
        }
    }

    void Handle(HttpListenerContext ctx)
    {
        HttpListenerRequest req = ctx.Request;
        string path = req.Url.AbsolutePath;
        string last = path.Substring(path.LastIndexOf('/') + 1);
        byte[] body;
        using (MemoryStream ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }

        if (last == "index.php") {
            Dictionary<string, string> fields = ParseForm(req.ContentType, body);
            foreach (string key in req.QueryString.AllKeys)
                if (key != null && !fields.ContainsKey(key)) fields[key] = req.QueryString[key];
            string op, data;
            fields.TryGetValue("op", out op);
            fields.TryGetValue("data", out data);
            string answer;
            lock (_players) answer = Api(op, data);
            if (Log != null) Log.WriteLine("[server] op " + op + " " + data + " -> " + answer);
            Reply(ctx, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(answer));
        } else if (last == "gw24.jsp") {
            if (Log != null) Log.WriteLine("[server] " + path + " -> " + BlackPackageAnswer);
            Reply(ctx, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(BlackPackageAnswer ?? ""));
        } else if (last == "allGameList.json") {
            if (Log != null) Log.WriteLine("[server] " + path);
            Reply(ctx, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(GameList()));
        } else if (last.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) {
            if (Log != null) Log.WriteLine("[server] " + path);
            Reply(ctx, "image/png", BlankPng());
        } else {
            if (Log != null) Log.WriteLine("[server] " + path + " -> 404");
            ctx.Response.StatusCode = 404;
            ctx.Response.Close();
        }
    }

    static void Reply(HttpListenerContext ctx, string type, byte[] bytes)
    {
        ctx.Response.ContentType = type;
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        ctx.Response.Close();
    }

    // ---- index.php: ops 1, 2, 5, 6 (as src/DataService.cs sends and reads them) ----

    string Api(string op, string data)
    {
        JsonElement d;
        try {
            using (JsonDocument doc = JsonDocument.Parse(string.IsNullOrEmpty(data) ? "{}" : data)) d = doc.RootElement.Clone();
        } catch (JsonException) { return Error("bad data"); }
        if (d.ValueKind != JsonValueKind.Object) return Error("bad data");
        // The "sgt" md5 signature inside data is accepted unchecked (src only has a placeholder salt).

        switch (op) {
            case "1": {   // join the ranking
                Player p = Get(Int(d, "userId", 0));
                p.joined = true;
                p.userName = Str(d, "userName", "");
                p.bestScore = Int(d, "bestScore", 0);
                p.bestScoreLevel = Int(d, "bestScoreLevel", 1);
                p.dev = Int(d, "dev", 3);
                return Ok(new Dictionary<string, object> { { "userIndex", IndexOf(p) }, { "scoreRank", Ranking() } });
            }
            case "2": {   // sync, every 60 s; userId 0 gets a new id
                Player p = Get(Int(d, "userId", 0));
                return Ok(new Dictionary<string, object> {
                    { "userId", p.userId }, { "userIndex", IndexOf(p) }, { "scoreRank", Ranking() },
                    { "supportPoints", p.supportPoints }, { "version", Version },
                    { "time", DateTimeOffset.UtcNow.ToUnixTimeSeconds() } });
            }
            case "5": {   // support: the supported player gets one more supportNum, the supporter one support point
                int target = Int(d, "beSupportedUserId", 0);
                Player s;
                if (!_players.TryGetValue(target, out s)) return Error("no such user");
                Player p = Get(Int(d, "userId", 0));
                s.supportNum++;
                p.supportPoints++;
                return Ok(new Dictionary<string, object> { { "userId", p.userId }, { "beSupportedUserId", target }, { "supportPoints", p.supportPoints } });
            }
            case "6": {   // exchange: 30 support points per unit, refused when short
                Player p = Get(Int(d, "userId", 0));
                int units = Int(d, "exchange", 0);
                if (units <= 0 || p.supportPoints < units * SupportPointsPerExchange) return Error("not enough support points");
                p.supportPoints -= units * SupportPointsPerExchange;
                return Ok(new Dictionary<string, object> { { "exchange", units }, { "supportPoints", p.supportPoints } });
            }
            default:
                return Error("unknown op");
        }
    }

    // Another phone's player in the ranking (as if it had joined, op 1); returns its id.
    public int AddPlayer(string userName, int bestScore, int bestScoreLevel = 1)
    {
        lock (_players) {
            Player p = Get(0);
            p.joined = true;
            p.userName = userName;
            p.bestScore = bestScore;
            p.bestScoreLevel = bestScoreLevel;
            return p.userId;
        }
    }

    // The player with this id; 0 gets a new id, an unknown id is taken as given (e.g. after a server restart).
    Player Get(int id)
    {
        Player p;
        if (id > 0 && _players.TryGetValue(id, out p)) return p;
        if (id <= 0) { while (_players.ContainsKey(_nextId)) _nextId++; id = _nextId++; }
        p = new Player { userId = id, supportPoints = StartSupportPoints };
        _players[id] = p;
        return p;
    }

    List<Player> Ranked()
    {
        return _players.Values.Where(p => p.joined).OrderByDescending(p => p.bestScore).ThenBy(p => p.userId).ToList();
    }

    // 0-based place in the ranking, -1 when not in it: the game shows userIndex + 1, or "--" below 0
    // (src/RankingView.cs), as it shows row i as i + 1 (src/RankingRowView.cs).
    int IndexOf(Player p) { return Ranked().IndexOf(p); }

    List<object> Ranking()
    {
        return Ranked().Take(30).Select(p => (object)new Dictionary<string, object> {
            { "userId", p.userId }, { "userName", p.userName }, { "bestScoreLevel", p.bestScoreLevel },
            { "bestScore", p.bestScore }, { "supportNum", p.supportNum }, { "dev", p.dev } }).ToList();
    }

    static string Ok(Dictionary<string, object> data)
    {
        return JsonSerializer.Serialize(new Dictionary<string, object> { { "err", 0 }, { "data", data } }, Json);
    }

    static string Error(string message)
    {
        return JsonSerializer.Serialize(new Dictionary<string, object> { { "err", 1 }, { "data", message } }, Json);
    }

    static int Int(JsonElement d, string key, int def)
    {
        JsonElement v;
        if (!d.TryGetProperty(key, out v)) return def;
        double n;
        if (v.ValueKind == JsonValueKind.Number) return (int)v.GetDouble();
        if (v.ValueKind == JsonValueKind.String && double.TryParse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out n)) return (int)n;
        return def;
    }

    static string Str(JsonElement d, string key, string def)
    {
        JsonElement v;
        if (!d.TryGetProperty(key, out v)) return def;
        return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString();
    }

    // ---- form bodies: application/x-www-form-urlencoded or multipart/form-data ----

    static Dictionary<string, string> ParseForm(string contentType, byte[] body)
    {
        Dictionary<string, string> fields = new Dictionary<string, string>();
        contentType = contentType ?? "";
        string text = Encoding.UTF8.GetString(body);
        if (contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase)) {
            int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b < 0) return fields;
            string boundary = contentType.Substring(b + 9).Split(';')[0].Trim().Trim('"');
            foreach (string part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None)) {
                int sep = part.IndexOf("\r\n\r\n");
                if (sep < 0) continue;
                string head = part.Substring(0, sep);
                int n = head.IndexOf("name=\"");
                if (n < 0) continue;
                string name = head.Substring(n + 6, head.IndexOf('"', n + 6) - n - 6);
                string value = part.Substring(sep + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                fields[name] = value;
            }
        } else {
            foreach (string pair in text.Split('&')) {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                fields[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }
        return fields;
    }

    // ---- allGameList.json and its images ----

    static string GameList()
    {
        List<object> games = new List<object>();
        for (int i = 1; i <= 2; i++)
            games.Add(new Dictionary<string, object> { { "valid", 1 }, { "id", i }, { "name", "Game " + i },
                { "img", "http://games.example/img/" + i + ".png" }, { "url", "http://games.example/game/" + i } });
        return JsonSerializer.Serialize(new Dictionary<string, object> { { "gamelist", games } }, Json);
    }

    // A blank (white) 593x960 RGB PNG, made once.
    public static byte[] BlankPng()
    {
        if (_png != null) return _png;
        const int w = 593, h = 960;
        byte[] raw = new byte[h * (1 + w * 3)];
        for (int y = 0; y < h; y++) {
            int row = y * (1 + w * 3);
            raw[row] = 0;   // filter: none
            for (int i = 1; i <= w * 3; i++) raw[row + i] = 255;
        }
        MemoryStream idat = new MemoryStream();
        using (ZLibStream z = new ZLibStream(idat, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
        MemoryStream png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
        byte[] ihdr = new byte[13];
        BigEndian(ihdr, 0, w);
        BigEndian(ihdr, 4, h);
        ihdr[8] = 8;    // bit depth
        ihdr[9] = 2;    // colour type: RGB
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return _png = png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] buf = new byte[12 + data.Length];
        BigEndian(buf, 0, data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
        Array.Copy(data, 0, buf, 8, data.Length);
        uint crc = 0xFFFFFFFF;
        for (int i = 4; i < 8 + data.Length; i++) {
            crc ^= buf[i];
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        BigEndian(buf, 8 + data.Length, (int)~crc);
        s.Write(buf, 0, buf.Length);
    }

    static void BigEndian(byte[] b, int at, int v)
    {
        b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
    }

    // Usage: Server [PORT] [--black-package ANSWER] [--version CODE] [--support-points N]
    // (PORT default 8090, ANSWER default "1", CODE default 10000, N default 0)
    public static void Main(string[] args)
    {
        int port = 8090, version = 10000, supportPoints = 0;
        string black = "1";
        for (int i = 0; i < args.Length; i++) {
            if (args[i] == "--black-package" && i + 1 < args.Length) black = args[++i];
            else if (args[i] == "--version" && i + 1 < args.Length) version = int.Parse(args[++i]);
            else if (args[i] == "--support-points" && i + 1 < args.Length) supportPoints = int.Parse(args[++i]);
            else port = int.Parse(args[i]);
        }
        GameServer server = new GameServer(port, black) { Version = version, StartSupportPoints = supportPoints, Log = Console.Out };
        server.Start();
        Console.WriteLine("[server] listening on http://127.0.0.1:" + server.Port + "/");
        ManualResetEvent done = new ManualResetEvent(false);
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
        done.WaitOne();
        server.Stop();
    }
}
