/*
 * Checks the hardware scan against the machine file and registry keys made by the tests. One
 * shared scan of stubs/machine.json is checked for the full report. Single steps run through
 * Scanner.Step on a fresh ScanReport, some against altered machine files swapped in with
 * Repo.WithMachine. One run of the built program writes its JSON. Registry keys a test creates are
 * removed in a finally block so later tests start without them.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace JalreNex.Tests
{
    public class ScanTests
    {
        [Fact]
        public void ScanReportsEachStepAndFillsEachSectionFromTheMachineFile()
        {
            // Repo.Scanned runs the scan at most once per test run, so ScannedKeys and
            // CurrentAtDone hold what that single run reported, even if another test class reached
            // it first.
            var r = Repo.Scanned;
            // Every step key must be reported once, in Steps order, with "done" last.
            Assert.Equal(Steps.Keys.Concat(new[] { "done" }), Repo.ScannedKeys);
            // Same reference, not equal content: Scanner.Current must hold the very report being
            // returned at the moment "done" is reported.
            Assert.Same(r, Repo.CurrentAtDone);
            Assert.Empty(r.Warnings);
            Assert.Equal("AMD Ryzen 5 5600X 6-Core Processor", r.Cpu.Name);
            Assert.Equal(12, r.Cpu.Threads);
            Assert.Equal(2, r.Ram.Modules.Count);
            Assert.Equal(32, r.Ram.TotalGB);
            Assert.Equal("DDR4", r.Ram.Modules[0].Type);
            // Assert.Single with a predicate fails unless exactly one disk is on the NVMe bus. Its
            // type must come from the bus type, while the SATA disk is expected as HDD.
            var nvme = Assert.Single(r.Disks, d => d.Bus == "NVMe");
            Assert.Equal("SSD", nvme.Type);
            Assert.Equal("BusType", nvme.TypeSource);
            Assert.Equal("HDD", r.Disks.Single(d => d.Bus == "SATA").Type);
            var display = Assert.Single(r.Displays);
            // The current rate (60) and the highest rate at the same resolution (165) are kept as
            // separate fields.
            Assert.Equal(60, display.RefreshHz);
            Assert.Equal(165, display.MaxRefreshHzAtThisResolution);
            Assert.Equal(new[] { "DELL S2721DGF" }, r.MonitorNames);
            var mouse = r.Peripherals.Single(p => p.Kind == "mouse");
            Assert.Equal("Logitech", mouse.Brand);
            Assert.True(mouse.Receiver && mouse.Wireless);
            Assert.Equal("HyperX Cloud Alpha Wireless", r.Peripherals.Single(p => p.Kind == "headset").Name);
            Assert.Equal("Windows 11 Pro", r.Os.Name);
            Assert.Equal("Balanced", r.Sys.PowerPlan);
            Assert.Equal("381b4222-f694-41f0-9685-ff5bb260df2e", r.Sys.PowerPlanGuid);
            Assert.Equal("2024-03-11", r.Sys.BiosDate);
            // Benchmark numbers depend on the machine running the tests, so only their signs are
            // checked.
            Assert.True(r.Bench.SingleThreadScore > 0 && r.Bench.MultiThreadScore > 0);
            Assert.True(r.Bench.BackgroundCpuPct >= 0);
        }

        [Fact]
        public void DumpWritesTheScanAsJson()
        {
            string file = Path.Combine(Repo.TempDir(), "out.json");
            // Runs the built program under mono and expects exit code 0 within 120 seconds. The
            // quotes keep a temp path with spaces as one argument.
            Assert.Equal(0, Repo.Run("--dump=\"" + file + "\"", 120));
            var cpu = (System.Collections.Generic.Dictionary<string, object>)Json.Parse(File.ReadAllText(file))["Cpu"];
            Assert.Equal("AMD Ryzen 5 5600X 6-Core Processor", cpu["Name"]);
        }

        [Fact]
        public void AFailingStepIsWarnedAndTheLaterStepsStillFill()
        {
            string file = Path.Combine(Repo.TempDir(), "machine.json");
            // This only works while the machine file holds exactly the text "NumberOfCores": 6. A
            // string where a number is expected should make the cpu step fail, while the other
            // sections read unaltered data.
            File.WriteAllText(file, File.ReadAllText(Repo.Machine).Replace("\"NumberOfCores\": 6", "\"NumberOfCores\": \"six\""));
            ScanReport r = null;
            Repo.WithMachine(file, () => r = Scanner.Run(_ => { }));
            // Exactly one warning, prefixed with the step key, and a null Cpu show that the
            // failure stayed inside its own step.
            Assert.StartsWith("cpu: ", Assert.Single(r.Warnings));
            Assert.Null(r.Cpu);
            Assert.Equal(32, r.Ram.TotalGB);
            Assert.Equal("Windows 11 Pro", r.Os.Name);
            Assert.NotNull(r.Bench);
        }

        [Fact]
        public void GamesComeFromSteamLibrariesAndInstalledProgramsOnce()
        {
            string steam = Repo.TempDir(), library = Repo.TempDir();
            Directory.CreateDirectory(Path.Combine(steam, "steamapps"));
            Directory.CreateDirectory(Path.Combine(library, "steamapps"));
            // The library file lists two folders, the default install path and a second library,
            // each with its own steamapps folder holding one app manifest.
            File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"),
                "\"libraryfolders\"\n{\n\t\"0\"\n\t{\n\t\t\"path\"\t\t\"" + steam + "\"\n\t}\n\t\"1\"\n\t{\n\t\t\"path\"\t\t\"" + library + "\"\n\t}\n}\n");
            File.WriteAllText(Path.Combine(library, "steamapps", "appmanifest_730.acf"), "\"AppState\" { }");
            File.WriteAllText(Path.Combine(steam, "steamapps", "appmanifest_1086940.acf"), "\"AppState\" { }");
            const string entry = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\JalreNexTest";
            try
            {
                // The install path key points the step at the temp folder, and the uninstall entry
                // adds one installed program by its display name.
                using (var k = Registry.CurrentUser.CreateSubKey(@"Software\Valve\Steam")) k.SetValue("SteamPath", steam);
                using (var k = Registry.LocalMachine.CreateSubKey(entry)) k.SetValue("DisplayName", "Baldur's Gate 3");
                var r = new ScanReport();
                Scanner.Step("games", r);
                // Two manifests and one program entry give only two games, so two of the three
                // sources must count as one game. The list is expected in this order.
                Assert.Equal(new[] { "bg3", "cs2" }, r.Games);
            }
            finally
            {
                // With false, a missing key is not an error, so cleanup still works if creation
                // stopped part way.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Valve", false);
                Registry.LocalMachine.DeleteSubKeyTree(entry, false);
            }
        }

        [Fact]
        public void VramFromTheDriverKeyBeatsAdapterRam()
        {
            const string cls = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
            string file = Path.Combine(Repo.TempDir(), "machine.json");
            // 4293918720 bytes is 4095 MB, and 2147483648 bytes is exactly 2048 MB.
            File.WriteAllText(file, "{ \"Win32_VideoController\": [ { \"Name\": \"Big Card\", \"AdapterRAM\": 4293918720 }, { \"Name\": \"Small Card\", \"AdapterRAM\": 2147483648 } ] }");
            try
            {
                // Key 0000 names no controller in the file, while 0001 names Big Card with 24 GiB
                // (24L << 30 bytes).
                using (var k = Registry.LocalMachine.CreateSubKey(cls + @"\0000"))
                {
                    k.SetValue("DriverDesc", "Other Card");
                    k.SetValue("HardwareInformation.qwMemorySize", 8L << 30, RegistryValueKind.QWord);
                }
                using (var k = Registry.LocalMachine.CreateSubKey(cls + @"\0001"))
                {
                    k.SetValue("DriverDesc", "Big Card");
                    k.SetValue("HardwareInformation.qwMemorySize", 24L << 30, RegistryValueKind.QWord);
                }
                var r = new ScanReport();
                Repo.WithMachine(file, () => Scanner.Step("gpu", r));
                // 24 GiB is 24 × 1024 = 24576 MB, expected from the registry over the 4095 MB in
                // WMI. The card with no matching driver key keeps its WMI value of 2048 MB.
                Assert.Equal(24576, r.Gpus[0].VramMB);
                Assert.Equal("registry", r.Gpus[0].VramSource);
                Assert.Equal(2048, r.Gpus[1].VramMB);
                Assert.Equal("wmi", r.Gpus[1].VramSource);
            }
            finally { Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Control\Class", false); }
        }
    }
}
