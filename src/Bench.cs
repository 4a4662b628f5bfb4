/*
 * Measures processor and memory performance into a BenchInfo. Run fixes the order of the phases.
 * It samples background load from kernel time counters, then times a xorshift-and-sqrt workload on
 * one thread and then on one thread per logical processor while polling clock speed, and last
 * times large array copies for memory bandwidth. Scores are counts of finished workload chunks per
 * second, reduced to medians, and the helpers share no state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;

namespace JalreNex
{
    public static class Bench
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FILETIME { public uint Low, High; public ulong Value { get { return ((ulong)High << 32) | Low; } } }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetSystemTimes(out FILETIME idle, out FILETIME kernel, out FILETIME user);

        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessorPowerInfo
        {
            public uint Number, MaxMhz, CurrentMhz, MhzLimit, MaxIdleState, CurrentIdleState;
        }

        [DllImport("powrprof.dll")]
        private static extern uint CallNtPowerInformation(int level, IntPtr inBuf, uint inLen, [Out] ProcessorPowerInfo[] outBuf, uint outLen);

        /// CPU-bound chunk: xorshift integer work plus a light sqrt touch to keep the FPU in the loop.
        private static double Chunk(ref ulong x)
        {
            double acc = 0;
            // Each call is a fixed 20000 xorshift steps. x is carried by ref so that successive
            // chunks continue one sequence, and the sqrt argument stays between 1 and 65536.
            for (int i = 0; i < 20000; i++)
            {
                x ^= x << 13; x ^= x >> 7; x ^= x << 17;
                acc += Math.Sqrt((x & 0xFFFF) + 1);
            }
            return acc;
        }

        private static long CountChunks(int milliseconds, int seed)
        {
            // The seed only shifts the starting state, so each caller gets its own sequence.
            ulong x = 88172645463325252UL + (ulong)seed;
            long count = 0;
            double sink = 0;
            var sw = Stopwatch.StartNew();
            // The clock is checked only between chunks, so the last chunk may run past the window
            // and is still counted.
            while (sw.ElapsedMilliseconds < milliseconds) { sink += Chunk(ref x); count++; }
            return count;
        }

        private static long Median(List<long> v)
        {
            var s = v.OrderBy(x => x).ToList();
            if (s.Count == 0) return 0;
            if (s.Count % 2 == 1) return s[s.Count / 2];
            // An even count averages the two middle values with integer division, e.g. 3, 5, 8, 10
            // gives (5 + 8) / 2 = 6.
            return (s[s.Count / 2 - 1] + s[s.Count / 2]) / 2;
        }

        /// System-wide busy % over a window, straight from the Windows kernel timers.
        private static double BusyPct(int ms)
        {
            FILETIME i0, k0, u0, i1, k1, u1;
            if (!GetSystemTimes(out i0, out k0, out u0)) return -1;
            Thread.Sleep(ms);
            if (!GetSystemTimes(out i1, out k1, out u1)) return -1;
            // Kernel time includes idle time, so kernel plus user is the whole processor time and
            // busy is one minus the idle share, e.g. 300 idle of 1200 total gives 75.0.
            double idle = i1.Value - i0.Value, sys = (k1.Value - k0.Value) + (u1.Value - u0.Value);
            return sys > 0 ? Math.Round(Math.Max(0, Math.Min(100, (1 - idle / sys) * 100)), 1) : -1;
        }

        /// Average current clock and lowest clock limit, both as % of the maximum clock.
        private static bool Clock(out double cur, out double lim)
        {
            cur = lim = 0;
            try
            {
                int n = Math.Max(1, Environment.ProcessorCount);
                var buf = new ProcessorPowerInfo[n];
                uint rc = CallNtPowerInformation(11, IntPtr.Zero, 0, buf, (uint)(n * Marshal.SizeOf(typeof(ProcessorPowerInfo))));
                // A nonzero status means the call failed, and no clock figures are reported.
                if (rc != 0) return false;
                // Both results are relative to the average maximum, so a limit below 100 means at
                // least one processor is capped.
                double mx = buf.Average(p => (double)p.MaxMhz);
                if (mx <= 0) return false;
                cur = buf.Average(p => (double)p.CurrentMhz) / mx * 100;
                lim = buf.Min(p => (double)p.MhzLimit) / mx * 100;
                return true;
            }
            catch { return false; }
        }

        /// Bulk-copy work that leaves cache: a 64 MB source copied into a 64 MB destination.
        private static double MemoryRound()
        {
            const int longs = 8 * 1024 * 1024; // x2 arrays x8 = 128 MB, beyond any L3
            var src = new long[longs];
            var dst = new long[longs];
            for (int i = 0; i < longs; i += 512) src[i] = i; // touch lightly: pages commit as copied
            Array.Copy(src, dst, longs);                     // warm both

            var sw = Stopwatch.StartNew();
            int passes = 0;
            // The loop runs at least 350 ms and at least two passes, whichever takes longer, so a
            // slow machine still gets an average.
            while (sw.ElapsedMilliseconds < 350 || passes < 2)
            {
                Array.Copy(src, dst, longs);
                passes++;
            }
            // Bytes moved over elapsed seconds gives GB/s, e.g. 10 passes in 0.5 s give 134217728
            // × 10 / 0.5 / 1e9 = 2.68.
            double secs = sw.Elapsed.TotalSeconds;
            GC.KeepAlive(dst);
            // Each pass: read src + write dst = 2 x 64 MiB.
            return Math.Round((134217728.0 * passes) / secs / 1e9, 2);
        }

        public static BenchInfo Run()
        {
            var total = Stopwatch.StartNew();
            var b = new BenchInfo { BenchVersion = 2, ThreadsUsed = Math.Max(1, Environment.ProcessorCount) };

            Thread.Sleep(300); // let steps-phase activity settle
            b.BackgroundCpuPct = BusyPct(1000);

            CountChunks(500, 0); // JIT + warm branch predictors off the record

            for (int r = 0; r < 5; r++) b.SingleRuns.Add(CountChunks(1000, r + 1));

            int threads = b.ThreadsUsed;
            var clocks = new List<double>();
            var limits = new List<double>();
            for (int r = 0; r < 3; r++)
            {
                var counts = new long[threads];
                var workers = new List<Thread>();
                for (int t = 0; t < threads; t++)
                {
                    int idx = t;
                    // idx is copied per iteration so each closure writes its own slot of counts,
                    // and worker seeds start at 2.
                    workers.Add(new Thread(() => { counts[idx] = CountChunks(1500, idx + 2); }) { IsBackground = true });
                }
                foreach (var w in workers) w.Start();
                // Sample the clock a few times while the workers run (80% of the round).
                for (int s = 0; s < 3; s++)
                {
                    // Three 400 ms waits sample the clock at about 0.4, 0.8 and 1.2 s into the 1.5
                    // s round, and failed samples are skipped.
                    Thread.Sleep(400);
                    double c, l;
                    if (Clock(out c, out l)) { clocks.Add(c); limits.Add(l); }
                }
                foreach (var w in workers) w.Join();
                // Scales the 1.5 s total to a per-second figure with integer math, e.g. 30000
                // chunks become 20000.
                b.MultiRuns.Add(counts.Sum() * 10 / 15);
            }

            // If the large allocations fail, only MemoryGBs is left unset and the remaining
            // results are still filled in.
            try
            {
                double best = 0;
                for (int r = 0; r < 5; r++) best = Math.Max(best, MemoryRound());
                b.MemoryGBs = best; // best of rounds: the machine's real ceiling
            }
            catch (OutOfMemoryException) { /* leave 0 */ }
            GC.Collect();

            b.SingleThreadScore = Median(b.SingleRuns);
            b.MultiThreadScore = Median(b.MultiRuns);
            if (clocks.Count > 0)
            {
                b.ClockPct = (int)Math.Round(clocks.Average());
                // The clock score is the mean of all samples, but the limit is the lowest one
                // seen.
                b.ClockLimitPct = (int)Math.Round(limits.Min());
            }
            b.DurationMs = (int)total.ElapsedMilliseconds;
            return b;
        }
    }
}
