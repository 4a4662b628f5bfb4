/*
 * Picks the UI language once, at type initialization. A non-empty RMS_LANG wins, with any value
 * starting with "tr" choosing Turkish and any other value choosing English; otherwise the OS UI
 * culture decides.
 */
using System;
using System.Globalization;

namespace JalreNex
{
    internal static class Lang
    {
        public static bool Tr = Detect();

        private static bool Detect()
        {
            string env = Environment.GetEnvironmentVariable("RMS_LANG");
            if (!string.IsNullOrEmpty(env)) return env.StartsWith("tr", StringComparison.OrdinalIgnoreCase);
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "tr";
        }

        public static string Code { get { return Tr ? "tr" : "en"; } }

        public static string T(string tr, string en) { return Tr ? tr : en; }

        public static CultureInfo Num { get { return Tr ? new CultureInfo("tr-TR") : CultureInfo.InvariantCulture; } }
    }
}
