using System;

namespace AppConstants
{
    /// <summary>
    /// File and folder names of the shared schedules folder.
    /// </summary>
    public class Constants
    {
        public const string SettingsFile = "Settings.xml";
        public const string UsersFile = "Users.xml";
        public const string ClientLogFile = "SchedulerClient.log";
        /// <summary>
        /// The shared folder under the all-users Documents folder.
        /// </summary>
        public const string AutomationSchedulesFolder = "Automation Schedules";
        /// <summary>
        /// Every reader of the schedules folder looks for this extension.
        /// </summary>
        public const string Schedule_FileExt = ".xml";
        /// <summary>
        /// Lower case, as it is compared with a lower-cased user name.
        /// </summary>
        public const string SystemUserName = "system";
    }
}
