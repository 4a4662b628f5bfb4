/*
 * Gathers a hardware and settings snapshot of the Windows machine into a ScanReport, reading WMI
 * classes, registry values and launcher files. Run walks the keys of Steps in order, tells the
 * caller each key, then hands it to Step. Step dispatches to one private reader per area; each
 * reader writes into the shared report rather than returning a value. Current points at the report
 * from the start of the run, so a reader of it can see areas fill in as they finish. A small set
 * of converters turns loosely typed WMI and registry values into strings, numbers, dates and
 * nullable flags, with missing values becoming null or zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace JalreNex
{
    public static class Scanner
    {
        /// <summary>
        /// The report being filled, or the demo's; the checklist reads it while the scan runs.
        /// </summary>
        public static ScanReport Current { get; set; }

        /// <summary>
        /// The callback gets each step key just before that step runs, and then "done" once
        /// ScannedAtUtc is set, so it can drive a progress display.
        /// </summary>
        public static ScanReport Run(Action<string> report)
        {
            var r = new ScanReport();
            // Published before the first step, so the checklist reads this report while it is
            // still being filled.
            Current = r;
            foreach (string key in Steps.Keys)
            {
                report(key);
                // One failing step is noted and the scan goes on with the next.
                try { Step(key, r); }
                catch (Exception e) { r.Warnings.Add(key + ": " + e.Message); }
            }
            // Invariant culture and a literal Z keep the stamp in one fixed UTC form whatever the
            // user's regional settings are.
            r.ScannedAtUtc = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            report("done");
            return r;
        }

        /// <summary>
        /// A key that matches no case leaves the report untouched; "bench" stores what Bench.Run
        /// returns rather than filling fields in place.
        /// </summary>
        internal static void Step(string key, ScanReport r)
        {
            switch (key)
            {
                case "cpu": Cpu(r); break;
                case "gpu": Gpu(r); break;
                case "ram": Ram(r); break;
                case "sys": Sys(r); break;
                case "disk": Disks(r); break;
                case "display": Displays(r); break;
                case "peripherals": Peripherals(r); break;
                case "os": Os(r); break;
                case "tweaks": Tweaks(r); break;
                case "games": Games(r); break;
                case "bench": r.Bench = Bench.Run(); break;
            }
        }

        // ------------------------------------------------------------ reading

        static List<ManagementBaseObject> Wmi(string query, string scope = @"root\cimv2")
        {
            // The rows are copied into a list before the searcher and the result collection are
            // disposed, and callers index into that list afterwards.
            using (var s = new ManagementObjectSearcher(scope, query))
            using (var found = s.Get())
                return found.Cast<ManagementBaseObject>().ToList();
        }

        // WMI's types differ from one source to another, so every value goes through Convert.
        static string Str(object v) { return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture).Trim(); }
        /// <summary>
        /// A missing value counts as zero, so an absent WMI property yields 0 rather than an error;
        /// Int narrows that long with a plain cast.
        /// </summary>
        static long Num(object v) { return v == null ? 0 : Convert.ToInt64(v, CultureInfo.InvariantCulture); }
        static int Int(object v) { return (int)Num(v); }
        static double GB(object bytes) { return Num(bytes) / (1024d * 1024d * 1024d); }

        /// <summary>
        /// A WMI datetime such as 20230915000000.000000-000 as yyyy-MM-dd.
        /// </summary>
        static string Date(object v)
        {
            // No value, or fewer than eight characters, gives null instead of a partial date.
            string s = Str(v);
            if (s == null || s.Length < 8) return null;
            return s.Substring(0, 4) + "-" + s.Substring(4, 2) + "-" + s.Substring(6, 2);
        }

        /// <summary>
        /// Null when the key or the value is missing; the key is closed right after the read.
        /// </summary>
        static object Reg(RegistryKey root, string path, string name)
        {
            using (var k = root.OpenSubKey(path)) return k == null ? null : k.GetValue(name);
        }

        /// <summary>
        /// Any non-zero number is true, so a DWORD of 1 gives true, 0 gives false, and an absent
        /// value stays null, which lets the report tell off apart from unknown.
        /// </summary>
        static bool? Flag(object v) { return v == null ? (bool?)null : Num(v) != 0; }

        // ------------------------------------------------------------ steps

        static void Cpu(ScanReport r)
        {
            // Only the first processor row is used; with no row at all, the Cpu entry is left as
            // it was.
            var p = Wmi("SELECT Name, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed FROM Win32_Processor").FirstOrDefault();
            if (p == null) return;
            r.Cpu = new CpuInfo
            {
                Name = Str(p["Name"]),
                Cores = Int(p["NumberOfCores"]),
                Threads = Int(p["NumberOfLogicalProcessors"]),
                MaxClockMHz = Int(p["MaxClockSpeed"])
            };
        }

        /// <summary>
        /// Matched against adapter names to mark integrated graphics; for Intel names, UHD, Iris or
        /// HD Graphics must appear somewhere after the word Intel.
        /// </summary>
        static readonly Regex IntegratedGpu = new Regex(@"Intel.*(UHD|Iris|HD Graphics)|Radeon(\(TM\))? Graphics|Vega \d+ Graphics", RegexOptions.IgnoreCase);

        static void Gpu(ScanReport r)
        {
            const string classKey = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
            // Each video controller becomes one GpuInfo. VRAM first comes from AdapterRAM in
            // bytes, so 2147483648 gives 2048 MB, and the registry may then replace that figure.
            foreach (var v in Wmi("SELECT Name, AdapterCompatibility, DriverVersion, DriverDate, AdapterRAM FROM Win32_VideoController"))
            {
                var g = new GpuInfo
                {
                    Name = Str(v["Name"]),
                    Vendor = Str(v["AdapterCompatibility"]),
                    DriverVersion = Str(v["DriverVersion"]),
                    DriverDate = Date(v["DriverDate"])
                };
                g.Integrated = g.Name != null && IntegratedGpu.IsMatch(g.Name);
                if (v["AdapterRAM"] != null) { g.VramMB = Num(v["AdapterRAM"]) / (1024 * 1024); g.VramSource = "wmi"; }

                // AdapterRAM stops at 4 GB; the driver's own key holds the full size.
                using (var cls = Registry.LocalMachine.OpenSubKey(classKey))
                    if (cls != null)
                        foreach (string sub in cls.GetSubKeyNames().Where(n => Regex.IsMatch(n, @"^\d{4}$")))
                            using (var k = cls.OpenSubKey(sub))
                            {
                                object size = k == null ? null : k.GetValue("HardwareInformation.qwMemorySize");
                                // Only subkeys whose DriverDesc equals the WMI name exactly and
                                // that carry a size qualify. The first such key wins and ends the
                                // search, so 8589934592 bytes there gives 8192 MB with source
                                // "registry". If none match, the WMI figure and its source stay.
                                if (size == null || Str(k.GetValue("DriverDesc")) != g.Name) continue;
                                g.VramMB = Num(size) / (1024 * 1024);
                                g.VramSource = "registry";
                                break;
                            }
                r.Gpus.Add(g);
            }
        }

        static void Ram(ScanReport r)
        {
            foreach (var m in Wmi("SELECT Capacity, Speed, ConfiguredClockSpeed, SMBIOSMemoryType, Manufacturer, PartNumber FROM Win32_PhysicalMemory"))
            {
                string type;
                // Known SMBIOS memory type codes map to a name; any other code, including 0 for a
                // missing value, leaves Type null.
                switch (Int(m["SMBIOSMemoryType"]))
                {
                    case 24: type = "DDR3"; break;
                    case 26: type = "DDR4"; break;
                    case 30: type = "LPDDR4"; break;
                    case 34: type = "DDR5"; break;
                    case 35: type = "LPDDR5"; break;
                    default: type = null; break;
                }
                // Capacity arrives in bytes; GB divides by 1024 cubed, so 17179869184 becomes
                // 16.0.
                r.Ram.Modules.Add(new RamModule
                {
                    CapacityGB = GB(m["Capacity"]),
                    SpeedMHz = Int(m["Speed"]),
                    ConfiguredSpeedMHz = Int(m["ConfiguredClockSpeed"]),
                    Type = type,
                    Manufacturer = Str(m["Manufacturer"]),
                    PartNumber = Str(m["PartNumber"])
                });
            }
            // The total is the sum of the modules' capacities, so it is 0 when WMI lists no
            // modules. The slot count adds MemoryDevices over every memory array, so two arrays of
            // 2 give 4.
            r.Ram.TotalGB = r.Ram.Modules.Sum(m => m.CapacityGB);
            r.Ram.SlotsTotal = Wmi("SELECT MemoryDevices FROM Win32_PhysicalMemoryArray").Sum(a => Int(a["MemoryDevices"]));
        }

        static void Sys(ScanReport r)
        {
            // Each of the three sources is queried separately and fills only its own fields, so a
            // missing row leaves those fields as they were.
            var cs = Wmi("SELECT Manufacturer, Model, PCSystemType FROM Win32_ComputerSystem").FirstOrDefault();
            if (cs != null)
            {
                r.Machine.Manufacturer = Str(cs["Manufacturer"]);
                r.Machine.Model = Str(cs["Model"]);
                // PCSystemType 2 marks a laptop; an absent value reads as 0 and gives false.
                r.Machine.IsLaptop = Int(cs["PCSystemType"]) == 2;
            }
            var product = Wmi("SELECT Version FROM Win32_ComputerSystemProduct").FirstOrDefault();
            if (product != null) r.Machine.ProductVersion = Str(product["Version"]);
            var board = Wmi("SELECT Manufacturer, Product FROM Win32_BaseBoard").FirstOrDefault();
            if (board != null)
            {
                r.Machine.BoardManufacturer = Str(board["Manufacturer"]);
                r.Machine.BoardProduct = Str(board["Product"]);
            }
        }

        static void Disks(ScanReport r)
        {
            // Physical disks are queried in the Storage namespace, where MSFT_PhysicalDisk is
            // read, not in root\cimv2.
            foreach (var d in Wmi("SELECT FriendlyName, Size, MediaType, BusType, HealthStatus FROM MSFT_PhysicalDisk", @"root\Microsoft\Windows\Storage"))
            {
                int media = Int(d["MediaType"]), bus = Int(d["BusType"]);
                // MediaType 3 is HDD and 4 is SSD. Known bus codes get a name and any other is
                // kept as its number, so a bus code of 10 shows as "10".
                var disk = new DiskInfo
                {
                    Name = Str(d["FriendlyName"]),
                    SizeGB = GB(d["Size"]),
                    Type = media == 3 ? "HDD" : media == 4 ? "SSD" : "Unknown",
                    TypeSource = "MediaType",
                    Bus = bus == 17 ? "NVMe" : bus == 11 ? "SATA" : bus == 7 ? "USB" : bus == 8 ? "RAID" : bus.ToString(CultureInfo.InvariantCulture)
                };
                // Windows often reports NVMe drives as Unknown media; NVMe is always solid state.
                if (disk.Type == "Unknown" && bus == 17) { disk.Type = "SSD"; disk.TypeSource = "BusType"; }
                if (d["HealthStatus"] != null)
                {
                    int health = Int(d["HealthStatus"]);
                    // A HealthStatus outside 0 to 2 sets Health to null; when the property is
                    // absent, Health is not touched at all.
                    disk.Health = health == 0 ? "Healthy" : health == 1 ? "Warning" : health == 2 ? "Unhealthy" : null;
                }
                r.Disks.Add(disk);
            }
        }

        static void Displays(ScanReport r)
        {
            foreach (var v in Wmi("SELECT Name, CurrentHorizontalResolution, CurrentVerticalResolution, CurrentRefreshRate FROM Win32_VideoController"))
            {
                // A controller with no positive current width is skipped, so only ones with an
                // active mode become displays.
                int w = Int(v["CurrentHorizontalResolution"]), h = Int(v["CurrentVerticalResolution"]);
                if (w <= 0) continue;
                // The highest refresh rate listed for this exact width and height becomes the
                // maximum, or 0 when none are listed; invariant formatting keeps group separators
                // out of the numbers in the query.
                var modes = Wmi(string.Format(CultureInfo.InvariantCulture,
                    "SELECT RefreshRate FROM CIM_VideoControllerResolution WHERE HorizontalResolution = {0} AND VerticalResolution = {1}", w, h));
                // The first display added is marked primary, which is simply the first qualifying
                // controller in WMI order.
                r.Displays.Add(new DisplayInfo
                {
                    Adapter = Str(v["Name"]),
                    Width = w,
                    Height = h,
                    RefreshHz = Int(v["CurrentRefreshRate"]),
                    MaxRefreshHzAtThisResolution = modes.Count == 0 ? 0 : modes.Max(m => Int(m["RefreshRate"])),
                    Primary = r.Displays.Count == 0
                });
            }
            // Monitor names are gathered on their own and are not paired with any adapter or
            // display entry.
            foreach (var m in Wmi("SELECT UserFriendlyName FROM WmiMonitorID", @"root\wmi"))
            {
                // An array of character codes padded with zeros.
                var codes = m["UserFriendlyName"] as Array;
                // A monitor without the array is skipped; codes are read up to the first zero, and
                // a name that ends up empty is not added.
                if (codes == null) continue;
                var sb = new StringBuilder();
                foreach (object c in codes)
                {
                    if (Num(c) == 0) break;
                    sb.Append((char)Num(c));
                }
                if (sb.Length > 0) r.MonitorNames.Add(sb.ToString().Trim());
            }
        }

        /// <summary>
        /// Keys are four-digit vendor ids in upper case, as Peripherals extracts them; two ids
        /// share one brand name.
        /// </summary>
        static readonly Dictionary<string, string> Brands = new Dictionary<string, string>
        {
            { "046D", "Logitech" }, { "1532", "Razer" }, { "1038", "SteelSeries" }, { "1B1C", "Corsair" },
            { "0951", "HyperX" }, { "03F0", "HyperX" }, { "0B05", "ASUS" }, { "1E7D", "ROCCAT" },
            { "2516", "Cooler Master" }, { "3434", "Keychron" }, { "045E", "Microsoft" }, { "054C", "Sony" }
        };

        // The names Windows gives any device of a class; they say nothing of the model.
        static readonly Regex GenericName = new Regex(@"^(HID[- ].*|USB (Input|Audio|Composite) Device|Standard .*)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Only entries whose PnP class is Mouse, Keyboard or MEDIA, and whose device id carries
        /// both a VID and a PID, take part.
        /// </summary>
        static void Peripherals(ScanReport r)
        {
            foreach (var e in Wmi("SELECT Name, DeviceID, PNPClass FROM Win32_PnPEntity"))
            {
                string cls = Str(e["PNPClass"]);
                string kind = cls == "Mouse" ? "mouse" : cls == "Keyboard" ? "keyboard" : cls == "MEDIA" ? "headset" : null;
                var id = Regex.Match(Str(e["DeviceID"]) ?? "", @"VID_([0-9A-F]{4})&PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
                if (kind == null || !id.Success) continue;
                // Ids are upper-cased so that 046d and 046D reach the same Brands key and the same
                // merge key, formed as VID:PID.
                string vid = id.Groups[1].Value.ToUpperInvariant(), vidPid = vid + ":" + id.Groups[2].Value.ToUpperInvariant();
                string name = Str(e["Name"]) ?? "";
                // A name containing Receiver counts as both receiver and wireless; the checks run
                // before a generic name is dropped, so generic names still set the flags.
                bool receiver = name.IndexOf("Receiver", StringComparison.OrdinalIgnoreCase) >= 0;
                bool wireless = receiver || name.IndexOf("Wireless", StringComparison.OrdinalIgnoreCase) >= 0;
                if (name.Length == 0 || GenericName.IsMatch(name)) name = null;

                // One device shows up as several entries; they are joined into one per kind and id.
                var p = r.Peripherals.FirstOrDefault(x => x.Kind == kind && x.VidPid == vidPid);
                if (p == null)
                {
                    string brand;
                    Brands.TryGetValue(vid, out brand);
                    p = new PeripheralInfo { Kind = kind, VidPid = vidPid, Brand = brand };
                    r.Peripherals.Add(p);
                }
                // The first entry with a real name names the device; across entries the flags only
                // ever turn on, never off.
                if (p.Name == null) p.Name = name;
                p.Receiver |= receiver;
                p.Wireless |= wireless;
            }
        }

        static void Os(ScanReport r)
        {
            var o = Wmi("SELECT Caption, BuildNumber, OSArchitecture FROM Win32_OperatingSystem").FirstOrDefault();
            if (o == null) return;
            string caption = Str(o["Caption"]);
            // Strips a leading "Microsoft " so Microsoft Windows 11 Pro becomes Windows 11 Pro;
            // other captions stay whole.
            r.Os.Name = caption != null && caption.StartsWith("Microsoft ") ? caption.Substring(10) : caption;
            r.Os.Build = Str(o["BuildNumber"]);
            r.Os.Architecture = Str(o["OSArchitecture"]);
        }

        static void Tweaks(ScanReport r)
        {
            // All settings go into r.Sys; each part below fills its own fields and leaves them
            // alone when its source is absent.
            var t = r.Sys;
            var plan = Wmi("SELECT ElementName, InstanceID FROM Win32_PowerPlan WHERE IsActive = TRUE", @"root\cimv2\power").FirstOrDefault();
            if (plan != null)
            {
                t.PowerPlan = Str(plan["ElementName"]);
                // The plan's GUID is taken from inside the braces of InstanceID; without a match
                // only the name is set.
                var guid = Regex.Match(Str(plan["InstanceID"]) ?? "", @"\{([0-9a-fA-F-]{36})\}");
                if (guid.Success) t.PowerPlanGuid = guid.Groups[1].Value;
            }
            t.GameMode = Flag(Reg(Registry.CurrentUser, @"Software\Microsoft\GameBar", "AutoGameModeEnabled"));
            long hags = Num(Reg(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\GraphicsDrivers", "HwSchMode"));
            // HwSchMode 2 means on and 1 means off; an absent value reads as 0 and, like any other
            // number, leaves Hags null.
            t.Hags = hags == 2 ? true : hags == 1 ? false : (bool?)null;

            var os = Wmi("SELECT SystemDrive, LastBootUpTime FROM Win32_OperatingSystem").FirstOrDefault();
            if (os != null)
            {
                // Free and total size come from the logical disk whose id equals the system drive,
                // such as C:.
                var drive = Wmi("SELECT FreeSpace, Size FROM Win32_LogicalDisk WHERE DeviceID = '" + Str(os["SystemDrive"]) + "'").FirstOrDefault();
                if (drive != null)
                {
                    t.SystemDriveFreeGB = GB(drive["FreeSpace"]);
                    t.SystemDriveSizeGB = GB(drive["Size"]);
                }
                // yyyyMMddHHmmss.ffffff then the offset from UTC in minutes.
                var boot = Regex.Match(Str(os["LastBootUpTime"]) ?? "", @"^(\d{14})\.\d+([+-]\d+)$");
                if (boot.Success)
                {
                    // Local boot time minus the offset gives UTC, so 10:30 with +120 becomes 08:30
                    // UTC; uptime is then whole hours, truncated.
                    var at = DateTime.ParseExact(boot.Groups[1].Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture)
                        .AddMinutes(-int.Parse(boot.Groups[2].Value, CultureInfo.InvariantCulture));
                    t.UptimeHours = (int)(DateTime.UtcNow - at).TotalHours;
                }
            }

            // Battery figures are read only when Win32_Battery has a row. Health is full charge
            // capacity times 100 over design capacity, truncated, so 45000 of 50000 gives 90; a
            // zero design capacity skips it.
            if (Wmi("SELECT * FROM Win32_Battery").Count > 0)
            {
                var full = Wmi("SELECT FullChargedCapacity FROM BatteryFullChargedCapacity", @"root\wmi").FirstOrDefault();
                var design = Wmi("SELECT DesignedCapacity FROM BatteryStaticData", @"root\wmi").FirstOrDefault();
                if (full != null && design != null && Num(design["DesignedCapacity"]) > 0)
                    t.BatteryHealthPct = (int)(Num(full["FullChargedCapacity"]) * 100 / Num(design["DesignedCapacity"]));
                var cycles = Wmi("SELECT CycleCount FROM BatteryCycleCount", @"root\wmi").FirstOrDefault();
                if (cycles != null) t.BatteryCycles = Int(cycles["CycleCount"]);
            }

            // The BIOS release date goes through Date, so only its day part is kept.
            var bios = Wmi("SELECT Manufacturer, SMBIOSBIOSVersion, ReleaseDate FROM Win32_BIOS").FirstOrDefault();
            if (bios != null)
            {
                t.BiosVendor = Str(bios["Manufacturer"]);
                t.BiosVersion = Str(bios["SMBIOSBIOSVersion"]);
                t.BiosDate = Date(bios["ReleaseDate"]);
            }

            object speed = Reg(Registry.CurrentUser, @"Control Panel\Mouse", "MouseSpeed");
            // MouseSpeed is compared as text: "0" means off, and anything else, such as "1", means
            // on.
            t.MouseAccel = speed == null ? (bool?)null : Str(speed) != "0";
            t.GameDvr = Flag(Reg(Registry.CurrentUser, @"System\GameConfigStore", "GameDVR_Enabled"));
            t.MemoryIntegrity = Flag(Reg(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\DeviceGuard\Scenarios\HypervisorEnforcedCodeIntegrity", "Enabled"));
        }

        // ------------------------------------------------------------ games

        // Installed-program and Epic names of the games the site has FPS estimates for.
        static readonly KeyValuePair<string, Regex>[] GameNames =
        {
            Game("valorant", @"^VALORANT"),
            Game("cs2", @"^Counter-Strike 2"),
            Game("lol", @"^League of Legends"),
            Game("fortnite", @"^Fortnite"),
            Game("rdr2", @"^Red Dead Redemption 2"),
            Game("cyberpunk", @"^Cyberpunk 2077"),
            Game("apex", @"^Apex Legends"),
            Game("r6", @"Rainbow Six Siege"),
            Game("overwatch", @"^Overwatch"),
            Game("rocketleague", @"^Rocket League"),
            Game("pubg", @"^PUBG"),
            Game("warzone", @"Warzone"),
            Game("marvelrivals", @"^Marvel Rivals"),
            Game("dota2", @"^Dota 2"),
            Game("eldenring", @"^ELDEN RING"),
            Game("bg3", @"^Baldur'?s Gate 3"),
            Game("ets2", @"^Euro Truck Simulator 2")
        };

        /// <summary>
        /// Patterns are matched case-insensitively; most are anchored at the start of the name,
        /// while r6 and warzone match anywhere in it.
        /// </summary>
        static KeyValuePair<string, Regex> Game(string key, string pattern)
        { return new KeyValuePair<string, Regex>(key, new Regex(pattern, RegexOptions.IgnoreCase)); }

        /// <summary>
        /// Steam app ids, as used in appmanifest file names, mapped to the same keys as GameNames;
        /// valorant, lol and fortnite have no entry here.
        /// </summary>
        static readonly Dictionary<string, string> SteamApps = new Dictionary<string, string>
        {
            { "730", "cs2" }, { "570", "dota2" }, { "1174180", "rdr2" }, { "1091500", "cyberpunk" },
            { "1172470", "apex" }, { "359550", "r6" }, { "578080", "pubg" }, { "1245620", "eldenring" },
            { "1086940", "bg3" }, { "227300", "ets2" }, { "252950", "rocketleague" }, { "2767030", "marvelrivals" },
            { "2357570", "overwatch" }, { "1938090", "warzone" }
        };

        static void Games(ScanReport r)
        {
            // add keeps the list free of duplicates and in discovery order; byName adds the key of
            // the first pattern, in GameNames order, that matches, or nothing.
            Action<string> add = k => { if (k != null && !r.Games.Contains(k)) r.Games.Add(k); };
            Action<string> byName = n => { if (n != null) add(GameNames.Where(g => g.Value.IsMatch(n)).Select(g => g.Key).FirstOrDefault()); };

            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            // Installed programs are read from the machine's 64-bit and 32-bit uninstall lists and
            // from the user's own. A root that doesn't exist is skipped, and each opened root is
            // disposed after its scan.
            foreach (var root in new[] { Registry.LocalMachine.OpenSubKey(uninstall), Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"), Registry.CurrentUser.OpenSubKey(uninstall) })
            {
                if (root == null) continue;
                using (root)
                    foreach (string sub in root.GetSubKeyNames())
                        using (var k = root.OpenSubKey(sub))
                            if (k != null) byName(Str(k.GetValue("DisplayName")));
            }

            string steam = Str(Reg(Registry.CurrentUser, @"Software\Valve\Steam", "SteamPath"));
            if (steam != null)
            {
                // The main Steam folder is always checked, and libraryfolders.vdf adds each path
                // value it lists with doubled backslashes unescaped, so D:\\Games becomes
                // D:\Games.
                var libraries = new List<string> { steam };
                string vdf = Path.Combine(steam, "steamapps", "libraryfolders.vdf");
                if (File.Exists(vdf))
                    foreach (Match m in Regex.Matches(File.ReadAllText(vdf), "\"path\"\\s+\"([^\"]+)\""))
                        libraries.Add(m.Groups[1].Value.Replace(@"\\", @"\"));
                // A game counts as installed when its appmanifest file exists in any library; the
                // main folder appearing twice in the list changes nothing.
                foreach (var app in SteamApps)
                    if (libraries.Any(l => File.Exists(Path.Combine(l, "steamapps", "appmanifest_" + app.Key + ".acf"))))
                        add(app.Value);
            }

            // Epic manifests are *.item files under the common application data folder, and each
            // one's DisplayName goes through the same name patterns as installed programs.
            string epic = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Epic", "EpicGamesLauncher", "Data", "Manifests");
            if (Directory.Exists(epic))
                foreach (string item in Directory.GetFiles(epic, "*.item"))
                {
                    // A file whose parse result is null or has no DisplayName adds nothing.
                    var d = Json.Parse(File.ReadAllText(item));
                    object name;
                    if (d != null && d.TryGetValue("DisplayName", out name)) byName(Str(name));
                }
        }
    }
}
