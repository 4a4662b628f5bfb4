/*
 * Checks the window and its texts: demo screenshots written by the built program, and the Details
 * and Copy JSON buttons on a form opened through Repo.OnForm. It also checks the text built by the
 * private BuildText for each Lang.Tr setting. The last test covers the first start, which copies
 * the program into Installer.InstallDir and registers the pelrivia link command. Forms run on the
 * shared UI thread from Repo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace JalreNex.Tests
{
    public class WindowTests
    {
        [Theory]
        [InlineData("done")]
        [InlineData("error")]
        public void DemoShotWritesOneFrameAndExits(string screen)
        {
            string file = Path.Combine(Repo.TempDir(), screen + ".png");
            // With --demo and --shot the program must write one image and exit by itself within 60
            // s with code 0. The image must be 800 × 680.
            Assert.Equal(0, Repo.Run("--demo=" + screen + " --shot=\"" + file + "\"", 60));
            using (var png = new Bitmap(file)) Assert.Equal(new Size(800, 680), png.Size);
        }

        [Fact]
        public void DetailsShowTheTechnicalReportAndCopyJson()
        {
            Lang.Tr = false;
            string details = null, clipboard = null;
            Repo.OnForm(() => new ScannerForm(null, "ready"), async form =>
            {
                await Repo.Press(form, "Details");
                // Exactly one TextBox is visible after Details, and its text is the technical
                // report.
                details = form.Controls[0].Controls.OfType<TextBox>().Single(b => b.Visible).Text;
                await Repo.Press(form, "Copy JSON");
                // The clipboard is read inside the script, so on the form's own UI thread.
                clipboard = Clipboard.GetText();
            });
            Assert.Contains("AMD Ryzen 7 5700X 8-Core Processor", details);
            // The heading and its indented drive entry are expected on separate lines joined by
            // Environment.NewLine.
            Assert.Contains("DRIVES" + Environment.NewLine + "  - Samsung SSD 980 1TB: 931 GB, SSD, NVMe, Healthy", details);
            var gpu = (Dictionary<string, object>)((object[])Json.Parse(clipboard)["Gpus"]).Single();
            Assert.Equal("AMD Radeon RX 5500 XT", gpu["Name"]);
        }

        [Fact]
        public void LanguagePicksTextsNumbersAndThePercentSide()
        {
            // BuildText is private and static, so it is reached by reflection and invoked with a
            // null target.
            var buildText = typeof(ScannerForm).GetMethod("BuildText", BindingFlags.NonPublic | BindingFlags.Static);
            var r = new ScanReport
            {
                Cpu = new CpuInfo { Name = "CPU X", MaxClockMHz = 3400 },
                Bench = new BenchInfo { SingleThreadScore = 12345, BackgroundCpuPct = 45, DurationMs = 15300 }
            };
            try
            {
                // The two settings expect 3400 MHz as 3,4 or 3.4 GHz, and 12345 grouped as 12.345
                // or 12,345. They expect the percent sign before or after 45, and 15300 ms as 15,3
                // or 15.3 seconds.
                Lang.Tr = true;
                string tr = (string)buildText.Invoke(null, new object[] { r });
                Assert.Equal("İşlemci", Steps.Label("cpu"));
                Assert.Contains("temel hız 3,4 GHz", tr);
                Assert.Contains("Tek çekirdek: 12.345", tr);
                Assert.Contains("Test öncesi arka plan yükü: %45", tr);
                Assert.Contains("Süre: 15,3 sn", tr);

                Lang.Tr = false;
                string en = (string)buildText.Invoke(null, new object[] { r });
                Assert.Equal("CPU", Steps.Label("cpu"));
                Assert.Contains("base clock 3.4 GHz", en);
                Assert.Contains("Single-core: 12,345", en);
                Assert.Contains("Background load before test: 45%", en);
                Assert.Contains("Duration: 15.3 s", en);
            }
            finally { Lang.Tr = false; }
        }

        [Fact]
        public void StartInstallsTheExeAndRegistersTheLink()
        {
            const string command = @"Software\Classes\pelrivia\shell\open\command";
            // Mono keeps the per-user registry as XML files under ~/.mono/registry, so once this
            // file exists the command key has been written.
            string values = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "registry", "CurrentUser", "software", "classes", "pelrivia", "shell", "open", "command", "values.xml");
            // Removing the install folder and the link key first means the test sees only what
            // this start writes.
            if (Directory.Exists(Installer.InstallDir)) Directory.Delete(Installer.InstallDir, true);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\pelrivia", false);
            using (var p = Repo.Start(""))
            {
                for (int i = 0; i < 300 && !(File.Exists(Installer.InstalledExe) && File.Exists(values)); i++) Thread.Sleep(100);
                // The test never waits for the program to end. It kills it once both files exist
                // or after 300 polls of 100 ms.
                p.Kill();
            }
            // The installed file must be a byte-for-byte copy of the built program, and the
            // command must pass the link on as "%1".
            Assert.Equal(File.ReadAllBytes(Repo.Exe), File.ReadAllBytes(Installer.InstalledExe));
            using (var k = Registry.CurrentUser.OpenSubKey(command))
                Assert.Equal("\"" + Installer.InstalledExe + "\" \"%1\"", k.GetValue(""));
        }
    }
}
