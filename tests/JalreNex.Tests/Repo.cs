using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JalreNex.Tests
{
    /// Paths in the checkout, the machine file's scan, and the built program run under mono.
    static class Repo
    {
        public static readonly string Root = FindRoot();
        public static readonly string Machine = Path.Combine(Root, "stubs", "machine.json");
        public static readonly string Exe = typeof(Scanner).Assembly.Location;

        static readonly Lazy<ScanReport> scanned = new Lazy<ScanReport>(() =>
            Scanner.Run(k => { ScannedKeys.Add(k); if (k == "done") CurrentAtDone = Scanner.Current; }));

        static Repo() { Environment.SetEnvironmentVariable("WMI_DATA", Machine); }

        /// One scan of stubs/machine.json, shared by the tests that need a scanned report, with the
        /// keys it reported and what Scanner.Current held when it reported "done".
        public static ScanReport Scanned { get { return scanned.Value; } }
        public static readonly List<string> ScannedKeys = new List<string>();
        public static ScanReport CurrentAtDone;

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "JalreNex.csproj"))) dir = dir.Parent;
            return dir.FullName;
        }

        public static string TempDir()
        {
            string d = Path.Combine(Path.GetTempPath(), "jalrenex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// Runs the scan steps against another machine file.
        public static void WithMachine(string file, Action run)
        {
            Environment.SetEnvironmentVariable("WMI_DATA", file);
            try { run(); }
            finally { Environment.SetEnvironmentVariable("WMI_DATA", Machine); }
        }

        /// Starts the built program under mono with the machine file and any other variables.
        public static Process Start(string args, params string[] env)
        {
            var p = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args) { UseShellExecute = false };
            p.EnvironmentVariables["WMI_DATA"] = Machine;
            for (int i = 0; i + 1 < env.Length; i += 2) p.EnvironmentVariables[env[i]] = env[i + 1];
            return Process.Start(p);
        }

        /// Runs the built program and waits for it to end by itself.
        public static int Run(string args, int seconds, params string[] env)
        {
            using (var p = Start(args, env))
            {
                if (!p.WaitForExit(seconds * 1000)) { p.Kill(); throw new TimeoutException("JalreNex " + args + " did not end in " + seconds + " s"); }
                return p.ExitCode;
            }
        }
    
        // Mono's WinForms wants one UI thread for the whole run; every test window lives on it.
        static readonly Lazy<SynchronizationContext> uiThread = new Lazy<SynchronizationContext>(() =>
        {
            SynchronizationContext context = null;
            var ready = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                context = new WindowsFormsSynchronizationContext();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.Wait();
            return context;
        });

        /// Shows the form on the UI thread, runs the script once it is shown, then closes it.
        public static void OnForm(Func<ScannerForm> make, Func<ScannerForm, Task> script)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            uiThread.Value.Post(_ =>
            {
                var form = make();
                form.Shown += async (s, e) =>
                {
                    try { await script(form); }
                    catch (Exception ex) { error = ex; }
                    form.Close();
                    done.Set();
                };
                form.Show();
            }, null);
            if (!done.Wait(120000)) throw new TimeoutException("the window did not finish");
            if (error != null) throw new Exception("in the window", error);
        }

        /// Waits for the visible button with this text and clicks it.
        public static async Task Press(ScannerForm form, string text)
        {
            Control button = null;
            for (int i = 0; i < 600 && button == null; i++, await Task.Delay(100))
                button = form.Controls[0].Controls.Cast<Control>().FirstOrDefault(c => c.Visible && c.Text == text);
            if (button == null) throw new TimeoutException("no " + text + " button");
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
        }
    }
}
