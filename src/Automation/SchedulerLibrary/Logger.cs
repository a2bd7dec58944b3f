using System;
using System.IO;

namespace Automation.SchedulerLibrary
{
    public enum SchedulerModules
    {
        EventWatcher_DLL,
        SchedulerService
    }

    public enum SchedulerLogTypes
    {
        DEBUG,
        FATAL
    }

    /// <summary>
    /// Root element names of the settings file.
    /// </summary>
    public enum SchedulerComponents
    {
        EventWatcher_DLL,
        SchedulerService
    }

    /// <summary>
    /// Appends one line per entry to LogFilePath; Routines.InitializeLibrary points it at the
    /// service's or the client's log file.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Nothing is written while this is empty.
        /// </summary>
        public static string LogFilePath = string.Empty;
        /// <summary>
        /// The service logs to a fixed file beside the running program.
        /// </summary>
        public static readonly string ServiceLogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SchedulerService.log");

        /// <summary>
        /// Never throws, because every catch block of the library calls it.
        /// </summary>
        public static void Write(SchedulerModules module, SchedulerLogTypes logType, string method, string message)
        {
            try
            {
                if (string.IsNullOrEmpty(LogFilePath)) return;

                lock (typeof(Logger))
                {
                    File.AppendAllText(LogFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}\t{4}{5}", DateTime.Now, logType, module, method, message, Environment.NewLine));
                }
            }
            catch { }
        }
    }
}
