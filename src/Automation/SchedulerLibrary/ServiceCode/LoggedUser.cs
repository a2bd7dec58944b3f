/*
 * Reports which Windows user is signed in at the physical console. GetUsername takes the console
 * session id, asks Terminal Services for that session's user name, copies the name into a managed
 * string and frees the native buffer. When no name comes back, it reports "SYSTEM".
 */
using System;
using System.Runtime.InteropServices;

namespace Automation.SchedulerLibrary.ServiceCode
{
    /// <summary>
    /// Gets the Login User
    /// </summary>
    public class LoggedUser
    {
        public const int WTS_CURRENT_SESSION = -1;

        [DllImport("wtsapi32.dll")]
        static extern bool WTSQuerySessionInformation(System.IntPtr hServer, int sessionId, WTSINFOCLASS wtsInfoClass, out System.IntPtr ppBuffer, out int pBytesReturned);

        /// <summary>
        /// Members take their values from their position, counting up from 0, and that number is
        /// what the native call receives; reordering or inserting a member would query a different
        /// item.
        /// </summary>
        enum WTSINFOCLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo
        }

        [DllImport("Kernel32.dll")]
        static extern int WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", ExactSpelling = true, SetLastError = false)]
        public static extern void WTSFreeMemory(IntPtr memory);

        /// <summary>
        /// Gets the Active console user
        /// </summary>
        /// <returns>Active console user</returns>
        public static string GetUsername()
        {
            int sessionId = WTSGetActiveConsoleSessionId();
            IntPtr buffer;
            int strLength;
            string userName = "SYSTEM";
            // The byte count includes the terminating null, so a count of 1 is an empty name and
            // the "SYSTEM" default is kept.
            if (WTSQuerySessionInformation(System.IntPtr.Zero, sessionId, WTSINFOCLASS.WTSUserName, out buffer, out strLength) && strLength > 1)
            {
                userName = Marshal.PtrToStringAnsi(buffer);
                WTSFreeMemory(buffer);
                // Clearing the pointer keeps the check below from freeing this buffer a second
                // time.
                buffer = IntPtr.Zero;
            }

            // A buffer returned with an empty name is freed here.
            if(buffer != IntPtr.Zero)
                WTSFreeMemory(buffer);

            return userName;
        }
    }
}
