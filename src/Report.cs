/*
 * Plain property classes that describe one machine scan: ScanReport is the root, and it nests one
 * object each for CPU, RAM, machine, OS, benchmark and system settings, plus lists of GPUs, disks,
 * displays, peripherals, games and warnings. They hold no logic. When serialized with
 * JavaScriptSerializer, property names become the JSON keys, so renaming a property changes the
 * output.
 */
using System;
using System.Collections.Generic;

namespace JalreNex
{
    public class ScanReport
    {
        /// <summary>
        /// Cpu and Bench have no initializer and stay null until assigned, unlike the other nested
        /// objects and lists, which start empty.
        /// </summary>
        public CpuInfo Cpu { get; set; }
        public List<GpuInfo> Gpus { get; set; } = new List<GpuInfo>();
        public RamInfo Ram { get; set; } = new RamInfo();
        public MachineInfo Machine { get; set; } = new MachineInfo();
        public List<DiskInfo> Disks { get; set; } = new List<DiskInfo>();
        public List<DisplayInfo> Displays { get; set; } = new List<DisplayInfo>();
        public List<string> MonitorNames { get; set; } = new List<string>();
        public OsInfo Os { get; set; } = new OsInfo();
        public List<PeripheralInfo> Peripherals { get; set; } = new List<PeripheralInfo>();
        /// <summary>
        /// Kept as a string rather than a DateTime, so the serialized value is whatever text is
        /// assigned.
        /// </summary>
        public string ScannedAtUtc { get; set; }
        /// <summary>
        /// Defaults to "1.3.0", the same number the HTTP client in Api puts in its User-Agent and
        /// x-rms-client headers.
        /// </summary>
        public string ScannerVersion { get; set; } = "1.3.0";
        public BenchInfo Bench { get; set; }
        public SystemTweaks Sys { get; set; } = new SystemTweaks();
        public List<string> Games { get; set; } = new List<string>();
        public List<string> Warnings { get; set; } = new List<string>();
    }

    /// <summary>
    /// The nullable members serialize as null when left unset, which keeps "not set" apart from
    /// false or zero.
    /// </summary>
    public class SystemTweaks
    {
        public string PowerPlan { get; set; }
        public string PowerPlanGuid { get; set; }
        public bool? GameMode { get; set; }
        public bool? Hags { get; set; }
        /// <summary>
        /// The two drive sizes are non-nullable doubles, so they read 0 when unset.
        /// </summary>
        public double SystemDriveFreeGB { get; set; }
        public double SystemDriveSizeGB { get; set; }
        public int? BatteryHealthPct { get; set; }
        public int? BatteryCycles { get; set; }
        public string BiosVendor { get; set; }
        public string BiosVersion { get; set; }
        public string BiosDate { get; set; }
        public bool? MouseAccel { get; set; }
        public bool? GameDvr { get; set; }
        public bool? MemoryIntegrity { get; set; }
        public int? UptimeHours { get; set; }
    }

    public class CpuInfo
    {
        public string Name { get; set; }
        public int Cores { get; set; }
        public int Threads { get; set; }
        public int MaxClockMHz { get; set; }
    }
    public class GpuInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so an unset size serializes as null rather than 0; VramSource is a separate
        /// free-text field beside it.
        /// </summary>
        public long? VramMB { get; set; }
        public string VramSource { get; set; }
        public string DriverVersion { get; set; }
        public string DriverDate { get; set; }
        public string Vendor { get; set; }
        public bool Integrated { get; set; }
    }
    public class RamModule
    {
        /// <summary>
        /// CapacityGB is a double, so sizes that are not whole gigabytes keep their fraction.
        /// </summary>
        public double CapacityGB { get; set; }
        public int SpeedMHz { get; set; }
        public int ConfiguredSpeedMHz { get; set; }
        public string Type { get; set; }
        public string Manufacturer { get; set; }
        public string PartNumber { get; set; }
    }
    public class RamInfo
    {
        public List<RamModule> Modules { get; set; } = new List<RamModule>();
        public double TotalGB { get; set; }
        /// <summary>
        /// SlotsTotal is a separate count and is not derived from the length of Modules.
        /// </summary>
        public int SlotsTotal { get; set; }
    }
    public class MachineInfo
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string ProductVersion { get; set; }
        public string BoardManufacturer { get; set; }
        public string BoardProduct { get; set; }
        public bool IsLaptop { get; set; }
    }
    public class DiskInfo
    {
        public string Name { get; set; }
        public double SizeGB { get; set; }
        public string Type { get; set; }
        public string TypeSource { get; set; }
        public string Bus { get; set; }
        public string Health { get; set; }
    }
    public class DisplayInfo
    {
        public string Adapter { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int RefreshHz { get; set; }
        /// <summary>
        /// Stored beside RefreshHz, so the current rate and the highest rate at this width and
        /// height are kept apart.
        /// </summary>
        public int MaxRefreshHzAtThisResolution { get; set; }
        public bool Primary { get; set; }
    }
    public class PeripheralInfo
    {
        public string Kind { get; set; }
        public string Name { get; set; }
        public string Brand { get; set; }
        /// <summary>
        /// Held as a single string, not as two numbers.
        /// </summary>
        public string VidPid { get; set; }
        public bool Wireless { get; set; }
        public bool Receiver { get; set; }
    }
    public class OsInfo
    {
        public string Name { get; set; }
        public string Build { get; set; }
        public string Architecture { get; set; }
    }
    public class BenchInfo
    {
        public long SingleThreadScore { get; set; }
        public long MultiThreadScore { get; set; }
        public int ThreadsUsed { get; set; }
        public int BenchVersion { get; set; }
        /// <summary>
        /// Both run lists start empty, so they serialize as [] when no runs are recorded.
        /// </summary>
        public List<long> SingleRuns { get; set; } = new List<long>();
        public List<long> MultiRuns { get; set; } = new List<long>();
        public double MemoryGBs { get; set; }
        public double BackgroundCpuPct { get; set; }
        public int ClockPct { get; set; }
        public int ClockLimitPct { get; set; }
        public int DurationMs { get; set; }
    }
}
