/*
 * Stand-in for the Windows kernel32.dll on a host without Windows (libKernel32.so, reached
 * through the dllmap of Automation.SchedulerLibrary.dll.config). The console session is
 * session 1.
 */
int WTSGetActiveConsoleSessionId(void)
{
    return 1;
}
