/* Stand-in for kernel32.dll's GetSystemTimes where there is no Windows: reads the
   system-wide CPU times from /proc/stat and returns them as Windows does, in 100 ns
   units, with kernel time including idle time. Mono binds it through the dllmap in
   JalreNex.exe.config. */
#include <stdio.h>
#include <stdint.h>
#include <unistd.h>

typedef struct { uint32_t low, high; } FILETIME;

static void put(FILETIME *f, unsigned long long ticks, long hz)
{
    unsigned long long v = ticks * 10000000ULL / (unsigned long long)hz;
    f->low = (uint32_t)v;
    f->high = (uint32_t)(v >> 32);
}

int GetSystemTimes(FILETIME *idle, FILETIME *kernel, FILETIME *user)
{
    unsigned long long us = 0, ni = 0, sy = 0, id = 0, io = 0, irq = 0, sirq = 0;
    long hz = sysconf(_SC_CLK_TCK);
    FILE *f = fopen("/proc/stat", "r");
    if (!f) return 0;
    int n = fscanf(f, "cpu %llu %llu %llu %llu %llu %llu %llu", &us, &ni, &sy, &id, &io, &irq, &sirq);
    fclose(f);
    if (n < 4 || hz <= 0) return 0;
    put(idle, id + io, hz);
    put(kernel, sy + irq + sirq + id + io, hz);
    put(user, us + ni, hz);
    return 1;
}
