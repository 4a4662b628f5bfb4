/*
 * Lists the report step keys and maps each key to a label in the current language.
 */
namespace JalreNex
{
    internal static class Steps
    {
        /// <summary>
        /// Label has a case for each of these keys.
        /// </summary>
        public static readonly string[] Keys = { "cpu", "gpu", "ram", "sys", "disk", "display", "peripherals", "os", "tweaks", "games", "bench" };

        /// <summary>
        /// Each label goes through Lang.T, so the language is whatever Lang.Tr holds at the time of
        /// the call.
        /// </summary>
        public static string Label(string k)
        {
            switch (k)
            {
                case "cpu": return Lang.T("İşlemci", "CPU");
                case "gpu": return Lang.T("Ekran kartı", "Graphics card");
                case "ram": return Lang.T("Bellek (RAM)", "Memory (RAM)");
                case "sys": return Lang.T("Sistem ve anakart", "System and motherboard");
                case "disk": return Lang.T("Diskler", "Drives");
                case "display": return Lang.T("Ekran ve monitör", "Display and monitor");
                case "peripherals": return Lang.T("Mouse, klavye, kulaklık", "Mouse, keyboard, headset");
                case "os": return Lang.T("İşletim sistemi", "Operating system");
                case "tweaks": return Lang.T("Oyun ayarları ve BIOS", "Gaming settings and BIOS");
                case "games": return Lang.T("Yüklü oyunlar", "Installed games");
                case "bench": return Lang.T("Performans testi (~15 sn)", "Performance test (~15 s)");
                // An unknown key is returned unchanged, so a missing label shows the raw key
                // instead of failing.
                default: return k;
            }
        }
    }
}
