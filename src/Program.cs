/*
 * Entry point that reads a scan session id from a custom-scheme link argument and command-line
 * flags, then either writes one scan as indented JSON to a file and exits, or registers the link
 * handler and opens the scanner window with the session id and flags.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace JalreNex
{
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string session = SessionFromArgs(args);
            string demo = null;
            string shot = null;
            foreach (var a in args ?? new string[0])
            {
                // Only a value beginning with "tr", in any case, sets the flag true; any other
                // value sets it false.
                if (a.StartsWith("--lang="))
                    Lang.Tr = a.Substring(7).StartsWith("tr", StringComparison.OrdinalIgnoreCase);
                // A bare --demo sets demo to "done", while --demo=x keeps the text after the first
                // '='; a non-null demo also skips the install step below.
                if (a.StartsWith("--demo")) demo = a.Contains("=") ? a.Substring(a.IndexOf('=') + 1) : "done";
                if (a.StartsWith("--shot=")) shot = a.Substring(7);
                // Headless mode for testing: run the scan and write the JSON to a file
                if (a.StartsWith("--dump="))
                {
                    // The scan runs with an empty callback, and the return exits before visual
                    // styles, install or any window.
                    File.WriteAllText(a.Substring(7), Json.Pretty(Json.Serialize(Scanner.Run(_ => { }))));
                    return;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Keep a stable copy so the protocol link keeps working after we close
            if (demo == null) Installer.EnsureInstalled();

            Application.Run(new ScannerForm(session, demo, shot));
        }

        private static string SessionFromArgs(string[] args)
        {
            if (args == null) return null;
            foreach (var a in args)
            {
                // The first matching argument wins: the id must be exactly 16 letters or digits
                // after "?s=", with an optional slash before '?', and is lowercased, so
                // s=AB12CD34EF56GH78 yields ab12cd34ef56gh78.
                var m = Regex.Match(a ?? "", @"^pelrivia://scan/?\?s=([a-z0-9]{16})", RegexOptions.IgnoreCase);
                if (m.Success) return m.Groups[1].Value.ToLowerInvariant();
            }
            return null;
        }
    }
}
