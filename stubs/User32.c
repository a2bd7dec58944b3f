/*
 * Stand-in for the Windows user32.dll on a host without Windows (Mono loads it as libUser32.so).
 * The keyboard and mouse are the file named by LASTINPUT_FILE: its modification time is the
 * last input. LockWorkStation only reports success.
 */
#include <stdlib.h>
#include <sys/stat.h>
#include <time.h>

typedef struct
{
    unsigned int cbSize;
    unsigned int dwTime;
} LASTINPUTINFO;

/* dwTime is the moment of the last input on the clock of Environment.TickCount under Mono
   (CLOCK_MONOTONIC, in milliseconds). No variable or no file: FALSE. */
int GetLastInputInfo(LASTINPUTINFO *plii)
{
    const char *inputFile = getenv("LASTINPUT_FILE");
    struct stat st;
    struct timespec now, ticks;
    long long idleMs;

    if (!inputFile || !plii || stat(inputFile, &st) != 0)
        return 0;
    clock_gettime(CLOCK_REALTIME, &now);
    clock_gettime(CLOCK_MONOTONIC, &ticks);
    idleMs = (now.tv_sec - st.st_mtim.tv_sec) * 1000LL + (now.tv_nsec - st.st_mtim.tv_nsec) / 1000000;
    plii->dwTime = (unsigned int)(ticks.tv_sec * 1000LL + ticks.tv_nsec / 1000000 - idleMs);
    return 1;
}

int LockWorkStation(void)
{
    return 1;
}
