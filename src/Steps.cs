namespace JalreNex
{
    internal static class Steps
    {
        /// <summary>
        /// Every key here needs a case in Label, or the raw key is shown.
        /// </summary>
        public static readonly string[] Keys = { "cpu", "gpu", "ram", "sys", "disk", "display", "peripherals", "os", "tweaks", "games", "bench" };

        public static string Label(string k)
        {
            switch (k)
            {
                case "cpu": return Lang.Pick("İşlemci", "CPU");
                case "gpu": return Lang.Pick("Ekran kartı", "Graphics card");
                case "ram": return Lang.Pick("Bellek (RAM)", "Memory (RAM)");
                case "sys": return Lang.Pick("Sistem ve anakart", "System and motherboard");
                case "disk": return Lang.Pick("Diskler", "Drives");
                case "display": return Lang.Pick("Ekran ve monitör", "Display and monitor");
                case "peripherals": return Lang.Pick("Mouse, klavye, kulaklık", "Mouse, keyboard, headset");
                case "os": return Lang.Pick("İşletim sistemi", "Operating system");
                case "tweaks": return Lang.Pick("Oyun ayarları ve BIOS", "Gaming settings and BIOS");
                case "games": return Lang.Pick("Yüklü oyunlar", "Installed games");
                // Bench.Run's fixed sleeps and timed windows alone total 11.3 s, plus five memory
                // rounds of at least 350 ms each.
                case "bench": return Lang.Pick("Performans testi (~15 sn)", "Performance test (~15 s)");
                default: return k;
            }
        }
    }
}
