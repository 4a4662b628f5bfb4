// A plain stand-in for the scoring server, which can't be had here. It is NOT the real scoring: it
// answers the scanner's three calls on 127.0.0.1 with numbers derived from the uploaded report by
// the short rules below, so that the scanner's send, link and error paths can run.
//
// Rules (each part 0..100, linear up to its cap):
//   gpu       VRAM of the first dedicated card (else the first card); 16 GB or more is 100.
//   cpu       CPU threads; 24 or more is 100.
//   ram       total RAM; 32 GB or more is 100.
//   monitor   refresh rate of the primary display; 240 Hz or more is 100.
//   storage   best drive: NVMe 100, other SSD 70, HDD 30, none 0.
//   points    the mean of the five parts x 100 (0..10000); score is points / 100.
//   tier      iron < 2000 <= bronze < 3500 <= silver < 5000 <= gold < 6500 <= platinum < 8000
//             <= diamond < 9000 <= legend.
//   better    the score, at most 99.
//   verified  the report holds a bench with a single-thread score above zero.
//   fps       for the report's Games, up to four: the game's base FPS x (gpu + cpu) / 200, mine.
//   tips      from Sys, up to three: power plan not High or Ultimate performance, HAGS off, mouse
//             acceleration on, Game DVR on.
// Errors: an unknown session 404 session_not_found; a second report 409 session_used; a session
// older than 10 minutes 410 session_expired; a body without Cpu and Ram 400 invalid_report; any
// other path 404 in plain text. Every session and what it received stays in memory, and each
// request is logged to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace ScoreServer
{
    public class Session
    {
        public DateTime CreatedUtc = DateTime.UtcNow;
        public bool Opened;
        /// <summary>The body of the accepted report, and what was answered for it.</summary>
        public string Report;
        public Dictionary<string, object> Result;
    }

    public class Server : IDisposable
    {
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly string Address;
        readonly HttpListener _listener = new HttpListener();
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        static readonly Random Rnd = new Random();

        static void Main(string[] args)
        {
            var s = new Server(int.Parse(args[0]));
            Console.WriteLine("Scoring server stand-in on " + s.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(int port)
        {
            Address = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() { _listener.Close(); }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = _listener.GetContext(); }
                catch (Exception) { return; }
                // A request the listener already answered (such as a POST without a length) fails here alone.
                try { Handle(c); }
                catch (Exception e) { Console.WriteLine(e.Message); }
            }
        }

        void Handle(HttpListenerContext c)
        {
            string path = c.Request.Url.AbsolutePath, body;
            using (var r = new StreamReader(c.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
            int status = 404;
            object answer = null;
            var opened = Regex.Match(path, "^/api/session/([^/]+)/opened$");
            lock (Sessions)
            {
                if (c.Request.HttpMethod != "POST") { }
                else if (path == "/api/session")
                {
                    string id = new string(Enumerable.Range(0, 16).Select(i => "abcdefghijklmnopqrstuvwxyz0123456789"[Rnd.Next(36)]).ToArray());
                    Sessions[id] = new Session();
                    status = 200;
                    answer = new Dictionary<string, object> { { "sessionId", id } };
                }
                else if (opened.Success)
                {
                    Session s;
                    if (Sessions.TryGetValue(opened.Groups[1].Value, out s)) { s.Opened = true; status = 200; answer = new Dictionary<string, object>(); }
                    else { answer = Error("session_not_found"); }
                }
                else if (path == "/api/report") answer = Report(c.Request.QueryString["s"], body, out status);
            }
            Console.WriteLine(c.Request.HttpMethod + " " + c.Request.Url.PathAndQuery + " -> " + status);
            byte[] bytes = Encoding.UTF8.GetBytes(answer == null ? "Not found" : Json.Serialize(answer));
            c.Response.StatusCode = status;
            c.Response.ContentType = answer == null ? "text/plain" : "application/json";
            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            c.Response.Close();
        }

        static Dictionary<string, object> Error(string code) { return new Dictionary<string, object> { { "error", code } }; }

        Dictionary<string, object> Report(string id, string body, out int status)
        {
            Session s;
            status = 404;
            if (id == null || !Sessions.TryGetValue(id, out s)) return Error("session_not_found");
            status = 409;
            if (s.Report != null) return Error("session_used");
            status = 410;
            if (DateTime.UtcNow - s.CreatedUtc > TimeSpan.FromMinutes(10)) return Error("session_expired");
            Dictionary<string, object> report = null;
            try { report = Json.DeserializeObject(body) as Dictionary<string, object>; }
            catch (Exception) { }
            status = 400;
            if (Map(report, "Cpu") == null || Map(report, "Ram") == null) return Error("invalid_report");
            status = 200;
            s.Report = body;
            s.Result = Score(report);
            s.Result["url"] = Address + "/r/" + id;
            return s.Result;
        }

        // ------------------------------------------------------------ the rules

        static readonly Dictionary<string, KeyValuePair<string, int>> GameFps = new Dictionary<string, KeyValuePair<string, int>>
        {
            { "valorant", Game("Valorant", 400) }, { "cs2", Game("Counter-Strike 2", 300) }, { "lol", Game("League of Legends", 350) },
            { "fortnite", Game("Fortnite", 200) }, { "rdr2", Game("Red Dead Redemption 2", 110) }, { "cyberpunk", Game("Cyberpunk 2077", 100) },
            { "apex", Game("Apex Legends", 180) }, { "r6", Game("Rainbow Six Siege", 260) }, { "overwatch", Game("Overwatch 2", 240) },
            { "rocketleague", Game("Rocket League", 300) }, { "pubg", Game("PUBG", 160) }, { "warzone", Game("Warzone", 140) },
            { "marvelrivals", Game("Marvel Rivals", 150) }, { "dota2", Game("Dota 2", 280) }, { "eldenring", Game("Elden Ring", 90) },
            { "bg3", Game("Baldur's Gate 3", 110) }, { "ets2", Game("Euro Truck Simulator 2", 150) }
        };

        static KeyValuePair<string, int> Game(string name, int fps) { return new KeyValuePair<string, int>(name, fps); }

        static Dictionary<string, object> Score(Dictionary<string, object> r)
        {
            var gpus = List(r, "Gpus");
            var gpu = gpus.FirstOrDefault(g => !Bool(g, "Integrated")) ?? gpus.FirstOrDefault();
            var displays = List(r, "Displays");
            var display = displays.FirstOrDefault(d => Bool(d, "Primary")) ?? displays.FirstOrDefault();
            var disks = List(r, "Disks");
            var parts = new Dictionary<string, object>
            {
                { "gpu", Part(Num(gpu, "VramMB") / 1024, 16) },
                { "cpu", Part(Num(Map(r, "Cpu"), "Threads"), 24) },
                { "ram", Part(Num(Map(r, "Ram"), "TotalGB"), 32) },
                { "monitor", Part(Num(display, "RefreshHz"), 240) },
                { "storage", disks.Any(d => Str(d, "Bus") == "NVMe") ? 100 : disks.Any(d => Str(d, "Type") == "SSD") ? 70 : disks.Count > 0 ? 30 : 0 }
            };
            int points = (int)Math.Round(parts.Values.Average(v => (int)v) * 100);
            string[] tiers = { "iron", "bronze", "silver", "gold", "platinum", "diamond", "legend" };
            int[] floors = { 0, 2000, 3500, 5000, 6500, 8000, 9000 };

            double speed = ((int)parts["gpu"] + (int)parts["cpu"]) / 200.0;
            var fps = new List<object>();
            foreach (var key in (Get(r, "Games") as object[] ?? new object[0]).OfType<string>())
            {
                KeyValuePair<string, int> game;
                if (fps.Count < 4 && GameFps.TryGetValue(key, out game))
                    fps.Add(new Dictionary<string, object> { { "name", game.Key }, { "fps", (int)Math.Round(game.Value * speed) }, { "mine", true } });
            }

            var sys = Map(r, "Sys");
            string plan = Str(sys, "PowerPlan");
            var tips = new List<object>();
            if (plan != null && !Regex.IsMatch(plan, "High performance|Ultimate", RegexOptions.IgnoreCase))
                tips.Add(Tip("Switch to the High performance power plan", "Control Panel → Power Options. The CPU responds faster in games."));
            if (Get(sys, "Hags") as bool? == false)
                tips.Add(Tip("Turn on GPU scheduling", "Settings → Display → Graphics, then restart."));
            if (Get(sys, "MouseAccel") as bool? == true)
                tips.Add(Tip("Turn off mouse acceleration", "Mouse settings: untick Enhance pointer precision for steadier aim."));
            if (Get(sys, "GameDvr") as bool? == true)
                tips.Add(Tip("Turn off background recording", "Settings → Gaming → Captures. Recording in the background costs FPS."));

            var bench = Map(r, "Bench");
            return new Dictionary<string, object>
            {
                { "score", points / 100 },
                { "points", points },
                { "tier", tiers[Enumerable.Range(0, floors.Length).Last(i => points >= floors[i])] },
                { "verified", Num(bench, "SingleThreadScore") > 0 },
                { "parts", parts },
                { "better", Math.Min(99, points / 100) },
                { "fps", fps },
                { "tips", tips.Take(3).ToList() }
            };
        }

        static int Part(double value, double cap) { return (int)Math.Round(Math.Max(0, Math.Min(1, value / cap)) * 100); }

        static Dictionary<string, object> Tip(string title, string text)
        { return new Dictionary<string, object> { { "title", title }, { "text", text } }; }

        static object Get(Dictionary<string, object> d, string key)
        { object v; return d != null && d.TryGetValue(key, out v) ? v : null; }

        static Dictionary<string, object> Map(Dictionary<string, object> d, string key) { return Get(d, key) as Dictionary<string, object>; }

        static List<Dictionary<string, object>> List(Dictionary<string, object> d, string key)
        { return (Get(d, key) as object[] ?? new object[0]).OfType<Dictionary<string, object>>().ToList(); }

        static double Num(Dictionary<string, object> d, string key) { object v = Get(d, key); return v == null ? 0 : Convert.ToDouble(v); }
        static string Str(Dictionary<string, object> d, string key) { return Get(d, key) as string; }
        static bool Bool(Dictionary<string, object> d, string key) { return Get(d, key) as bool? == true; }
    }
}
