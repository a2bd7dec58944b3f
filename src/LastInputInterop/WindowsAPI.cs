/*
 * Wraps Windows user-input calls that lock the workstation and measure how long the machine has
 * gone without keyboard or mouse input. Both GetIdleTime and GetLastInputTime fill a LastInputInfo
 * through GetLastInputInfo and work in milliseconds of system tick count.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using LastInputInterop;

namespace LastInputInterop
{
    /// <summary>
    /// Laid out like the Win32 LASTINPUTINFO structure. Size must hold the structure's byte size
    /// before the call.
    /// </summary>
    internal struct LastInputInfo
    {
        public uint Size;
        public uint LastInputTick;
    }
}

namespace Windows_API
{
    public class Windows_API
    {
        #region LockWorkStation
        [DllImport("User32.dll", SetLastError = false)]
        public static extern bool LockWorkStation();
        #endregion

        #region GetLastInputInfo
        [DllImport("User32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern bool GetLastInputInfo(ref LastInputInfo lastinputinfo);
        
        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern uint GetLastError();

        public static uint GetIdleMinutes()
        {
            // Whole minutes, so an idle time of 61 minutes and 30 seconds reports as 61.
            return GetIdleTime() / 60000;
        }

        /// <summary>
        /// Environment.TickCount cast to uint has the same bits as the system tick. The unsigned
        /// subtraction, in the default unchecked context, therefore still gives the right
        /// difference after the counter wraps. A zero tick, as left by a failed call, returns 0.
        /// </summary>
        public static uint GetIdleTime()
        {
            LastInputInfo lastInPut = new LastInputInfo();
            //Gets the size of the structure
            lastInPut.Size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(lastInPut);
            //Get the last input information
            GetLastInputInfo(ref lastInPut);
            //Figure out how long the computer has been idle
            if (lastInPut.LastInputTick != 0) return ((uint)Environment.TickCount - lastInPut.LastInputTick);
            else return 0;
        }

        /// <summary>
        /// This is a signed int widened to long, so it turns negative after about 24.9 days of
        /// uptime.
        /// </summary>
        public static long GetTickCount()
        {
            return Environment.TickCount;
        }
        #endregion

        #region GetLastInputTime
        /// <summary>
        /// Returns -1 when GetLastInputInfo reports failure. Otherwise it returns the unsigned
        /// last-input tick widened to long.
        /// </summary>
        public static long GetLastInputTime()
        {
            LastInputInfo lastInPut = new LastInputInfo();
            try
            {
                //Gets the size of the structure
                lastInPut.Size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(lastInPut);
                //Get the last input information
                if (!GetLastInputInfo(ref lastInPut))
                {
                    return -1;
                }
            }
            catch(Exception error)
            {
                Automation.SchedulerLibrary.Logger.Write(Automation.SchedulerLibrary.SchedulerModules.SchedulerService, Automation.SchedulerLibrary.SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, error.Message);
            }

            return lastInPut.LastInputTick; // returns milliseconds.
        }
        #endregion
    }

}
