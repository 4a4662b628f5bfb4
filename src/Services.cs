/*
 * Helpers for the scanner. Installer copies the running executable into a per-user folder and
 * points a custom URL scheme at it. Json wraps JavaScriptSerializer with a larger size cap and a
 * small indenter. Api talks to the scoring server to start a session, mark it opened and upload a
 * report, turning replies into an UploadResult or into exceptions with user-facing messages. All
 * Api calls share one HttpClient; session creation and upload retry network failures and timeouts,
 * but not HTTP error statuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace JalreNex
{
    // First-run registration of the pelrivia:// protocol. Runs on every normal
    // launch (cheap, a few registry writes), so the link keeps working even if
    // the downloaded copy gets moved, renamed or deleted.
    public static class Installer
    {
        /// <summary>
        /// Per-user local application data, so copying here needs no machine-wide write access.
        /// </summary>
        public static string InstallDir
        { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PelriVia"); } }

        public static string InstalledExe
        { get { return Path.Combine(InstallDir, "JalreNex.exe"); } }

        public static void EnsureInstalled()
        {
            string exe = Application.ExecutablePath;
            try
            {
                // Full paths are compared case-insensitively, so running the installed copy itself
                // skips the copy.
                string run = Path.GetFullPath(Application.ExecutablePath);
                string dest = Path.GetFullPath(InstalledExe);
                if (!string.Equals(run, dest, StringComparison.OrdinalIgnoreCase))
                {
                    Directory.CreateDirectory(InstallDir);
                    byte[] bytes = File.ReadAllBytes(run);
                    // The length check comes first, so the existing copy is read only when sizes
                    // match, and an identical copy is never rewritten.
                    bool same = File.Exists(dest) && new FileInfo(dest).Length == bytes.Length &&
                                File.ReadAllBytes(dest).SequenceEqual(bytes);
                    if (!same) File.WriteAllBytes(dest, bytes);
                    exe = dest;
                }
            }
            catch
            {
                // Can't copy (folder in use etc.) - fall back to an existing install
                if (File.Exists(InstalledExe)) exe = InstalledExe;
            }
            // If the copy failed and no install exists, exe is still the running path, so the
            // scheme points at the current location.
            RegisterProtocol(exe);
        }

        static void RegisterProtocol(string exe)
        {
            try
            {
                // Under HKCU Software\Classes the scheme is registered for the current user only;
                // any registry failure is ignored.
                using (var k = Registry.CurrentUser.CreateSubKey(@"Software\Classes\pelrivia"))
                {
                    k.SetValue("", "URL:PelriVia Scanner");
                    // An empty "URL Protocol" value is what lets the Windows shell treat this key
                    // as a URL scheme.
                    k.SetValue("URL Protocol", "");
                    using (var icon = k.CreateSubKey("DefaultIcon")) icon.SetValue("", "\"" + exe + "\",0");
                    // The quoted "%1" passes the whole link as one argument, which SessionFromArgs
                    // in Program then matches.
                    using (var cmd = k.CreateSubKey(@"shell\open\command")) cmd.SetValue("", "\"" + exe + "\" \"%1\"");
                }
            }
            catch { }
        }
    }

    public static class Json
    {
        /// <summary>
        /// MaxJsonLength is 4 × 1024 × 1024 = 4,194,304 characters; longer input or output makes
        /// the serializer throw.
        /// </summary>
        static JavaScriptSerializer NewSerializer()
        { return new JavaScriptSerializer { MaxJsonLength = 4 * 1024 * 1024 }; }
        public static string Serialize(object o)
        { return NewSerializer().Serialize(o); }
        /// <summary>
        /// Returns null when the top-level JSON is not an object, for example an array, because of
        /// the as cast.
        /// </summary>
        public static Dictionary<string, object> Parse(string json)
        { return NewSerializer().DeserializeObject(json) as Dictionary<string, object>; }

        /// <summary>
        /// Indents by two spaces per nesting level and tracks quotes and backslash escapes, so
        /// braces or commas inside strings are copied unchanged. Existing whitespace is kept, and
        /// an empty {} becomes three lines. Example: {"a":[1]} becomes {, then "a": [ indented by
        /// 2, then 1 indented by 4, then ] and } on lines of their own.
        /// </summary>
        public static string Pretty(string json)
        {
            var sb = new StringBuilder();
            int depth = 0; bool inStr = false, esc = false;
            foreach (char c in json)
            {
                if (inStr)
                {
                    sb.Append(c);
                    if (esc) esc = false; else if (c == '\\') esc = true; else if (c == '"') inStr = false;
                    continue;
                }
                switch (c)
                {
                    case '"': inStr = true; sb.Append(c); break;
                    case '{': case '[':
                        sb.Append(c); depth++;
                        sb.Append(Environment.NewLine).Append(new string(' ', depth * 2)); break;
                    case '}': case ']':
                        depth--; sb.Append(Environment.NewLine).Append(new string(' ', depth * 2)).Append(c); break;
                    case ',':
                        sb.Append(c).Append(Environment.NewLine).Append(new string(' ', depth * 2)); break;
                    case ':':
                        sb.Append(": "); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
    }

    public class UploadResult
    {
        /// <summary>
        /// Better stays -1 when the reply has no "better" value; Tips hold title/text pairs, and
        /// Fps rows hold name, fps and "1" or "" for the mine flag.
        /// </summary>
        public string Url;
        public int Score;
        public int Points;
        public string Tier;
        public bool Verified;
        public List<string[]> Tips = new List<string[]>();
        public List<KeyValuePair<string, int>> Parts = new List<KeyValuePair<string, int>>();
        public int Better = -1;
        public List<string[]> Fps = new List<string[]>();
    }

    public static class Api
    {
        static readonly HttpClient Http = CreateClient();
        // RMS_API, when set, points the scanner at another scoring server, such as a local stand-in.
        static string Server { get { string v = Environment.GetEnvironmentVariable("RMS_API"); return string.IsNullOrEmpty(v) ? "https://scores.example" : v; } }
        static HttpClient CreateClient()
        {
            // A timeout surfaces as TaskCanceledException, which SendWithRetry treats as
            // retryable.
            var c = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
            c.DefaultRequestHeaders.UserAgent.ParseAdd("JalreNex/1.3.0");
            c.DefaultRequestHeaders.Add("x-rms-client", "scanner/1.3.0");
            return c;
        }

        // Flaky network / briefly-down server: retry a couple of times before giving up
        static async Task<HttpResponseMessage> SendWithRetry(Func<Task<HttpResponseMessage>> send)
        {
            Exception last = null;
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try { return await send(); }
                catch (HttpRequestException e) { last = e; }
                catch (TaskCanceledException e) { last = e; }
                await Task.Delay(1500 * (attempt + 1));
            }
            throw new Exception(Lang.T(
                "PelriVia’a bağlanılamadı. İnternet bağlantını kontrol edip tekrar dene. Sorun sürerse Komut İstemi’nde “ipconfig /flushdns” yazmak genelde çözer.",
                "Couldn’t reach PelriVia. Check your internet connection and try again. If it keeps happening, running “ipconfig /flushdns” in Command Prompt usually fixes it.")
                + (last == null ? "" : " (" + Inner(last) + ")"));
        }

        static string Inner(Exception ex)
        { while (ex.InnerException != null) ex = ex.InnerException; return ex.Message; }

        /// <summary>
        /// The body is parsed before the status is checked, so an error reply whose body is not a
        /// JSON object reports only the numeric status.
        /// </summary>
        static Dictionary<string, object> ParseOrThrow(string body, int status)
        {
            Dictionary<string, object> d = null;
            try { d = Json.Parse(body); } catch { }
            if (d == null)
                throw new Exception(Lang.T("Sunucudan beklenmeyen yanıt geldi (", "Unexpected response from the server (") + status + ").");
            return d;
        }

        /// <summary>
        /// A missing or null key gives null; other values are formatted with the invariant culture,
        /// so 12.5 keeps its dot.
        /// </summary>
        static string Str(Dictionary<string, object> d, string key)
        {
            object v; if (!d.TryGetValue(key, out v) || v == null) return null;
            return Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static async Task<string> CreateSession()
        {
            // A new content object for each attempt: the client disposes the one it has sent.
            Func<StringContent> req = () => { var c = new StringContent(""); c.Headers.Add("x-rms-lang", Lang.Code); return c; };
            // The session id comes back as sessionId, and the method returns null if that key is
            // absent.
            var res = await SendWithRetry(() => Http.PostAsync(Server + "/api/session", req()));
            var d = ParseOrThrow(await res.Content.ReadAsStringAsync(), (int)res.StatusCode);
            if (!res.IsSuccessStatusCode)
                throw new Exception(Lang.T("Oturum açılamadı (", "Couldn’t start a session (") + (int)res.StatusCode + ").");
            return Str(d, "sessionId");
        }

        public static async Task MarkOpened(string session)
        {
            // No retry and no status check, and every exception is swallowed, so a failure here
            // never reaches the caller.
            try { await Http.PostAsync(Server + "/api/session/" + Uri.EscapeDataString(session) + "/opened", new StringContent("")); }
            catch { }
        }

        public static async Task<UploadResult> Upload(string session, string json)
        {
            // The lambda builds fresh content for each attempt, for the same reason as in
            // CreateSession.
            var res = await SendWithRetry(() => Http.PostAsync(
                Server + "/api/report?s=" + Uri.EscapeDataString(session),
                new StringContent(json, Encoding.UTF8, "application/json")));
            var d = ParseOrThrow(await res.Content.ReadAsStringAsync(), (int)res.StatusCode);
            if (!res.IsSuccessStatusCode)
            {
                // Falls back to the status enum name, such as NotFound, which ErrorText then shows
                // after its generic prefix.
                string code = Str(d, "error") ?? res.StatusCode.ToString();
                throw new Exception(ErrorText(code));
            }
            // score is required: a missing key throws KeyNotFoundException. Missing points default
            // to score × 100, so 87 gives 8700, and Verified is true only for a JSON boolean true.
            var r = new UploadResult
            {
                Url = Str(d, "url"),
                Score = Convert.ToInt32(d["score"], System.Globalization.CultureInfo.InvariantCulture),
                Tier = Str(d, "tier"),
                Points = d.ContainsKey("points") ? Convert.ToInt32(d["points"], System.Globalization.CultureInfo.InvariantCulture) : Convert.ToInt32(d["score"], System.Globalization.CultureInfo.InvariantCulture) * 100,
                Verified = d.ContainsKey("verified") && d["verified"] is bool && (bool)d["verified"],
            };
            object tipsV;
            // Entries without a title are skipped, and at most three tips are kept.
            if (d.TryGetValue("tips", out tipsV) && tipsV is object[])
                foreach (var t in (object[])tipsV)
                {
                    var td = t as Dictionary<string, object>;
                    if (td != null && Str(td, "title") != null) r.Tips.Add(new[] { Str(td, "title"), Str(td, "text") ?? "" });
                    if (r.Tips.Count == 3) break;
                }
            // Parts, better and fps are optional, so a malformed value stops filling here without
            // failing the upload; items already added stay.
            try
            {
                object pv;
                if (d.TryGetValue("parts", out pv) && pv is Dictionary<string, object>)
                    foreach (var key in new[] { "gpu", "cpu", "ram", "monitor", "storage" })
                    {
                        object part;
                        if (((Dictionary<string, object>)pv).TryGetValue(key, out part) && part != null)
                            r.Parts.Add(new KeyValuePair<string, int>(key, Convert.ToInt32(part, System.Globalization.CultureInfo.InvariantCulture)));
                    }
                if (d.TryGetValue("better", out pv) && pv != null) r.Better = Convert.ToInt32(pv, System.Globalization.CultureInfo.InvariantCulture);
                if (d.TryGetValue("fps", out pv) && pv is object[])
                    foreach (var f in (object[])pv)
                    {
                        var fd = f as Dictionary<string, object>;
                        if (fd != null && Str(fd, "name") != null && Str(fd, "fps") != null)
                            r.Fps.Add(new[] { Str(fd, "name"), Str(fd, "fps"), fd.ContainsKey("mine") && fd["mine"] is bool && (bool)fd["mine"] ? "1" : "" });
                        // At most four fps rows are kept, and rows missing a name or fps are
                        // skipped.
                        if (r.Fps.Count == 4) break;
                    }
            }
            catch { }
            return r;
        }

        /// <summary>
        /// Known error codes map to fixed messages; any other code is shown verbatim after the
        /// prefix.
        /// </summary>
        static string ErrorText(string code)
        {
            switch (code)
            {
                case "session_used": return Lang.T("Bu tarama zaten gönderilmiş. Sitede tekrar Tara’ya bas.", "This scan was already sent. Click Scan on the site again.");
                case "session_expired": return Lang.T("Tarama süresi doldu. Sitede tekrar Tara’ya bas.", "The scan timed out. Click Scan on the site again.");
                case "session_not_found": return Lang.T("Tarama oturumu bulunamadı. Sitede tekrar Tara’ya bas.", "Scan session not found. Click Scan on the site again.");
                case "invalid_report": return Lang.T("Rapor eksik görünüyor.", "The report looks incomplete.");
                default: return Lang.T("Sunucu hatası: ", "Server error: ") + code;
            }
        }
    }
}
