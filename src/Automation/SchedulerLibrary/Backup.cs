using System;
using System.Diagnostics;
using System.IO;

namespace Automation.SchedulerLibrary
{
    /// <summary>
    /// Keeps a copy of a schedule or users file beside it, named the file's path plus
    /// BackupFileExt.
    /// </summary>
    public class Backup
    {
        public enum FileType
        {
            TaskSchedules,
            Users
        }

        public string BackupFileExt = ".bak";

        /// <summary>
        /// Replaces an older copy. Failures are logged, never thrown, as callers run this from
        /// finally blocks.
        /// </summary>
        public void CreateBackupFromFile(string filePath, FileType fileType)
        {
            try
            {
                File.Copy(filePath, filePath + BackupFileExt, true);
            }
            catch (Exception err)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, fileType + " backup of " + filePath + ": " + err.Message);
            }
        }

        public void DeleteBackupOfFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath + BackupFileExt))
                    File.Delete(filePath + BackupFileExt);
            }
            catch (Exception err)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, err.Message);
            }
        }
    }
}
