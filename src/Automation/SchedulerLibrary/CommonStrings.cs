using System;

namespace Automation.SchedulerLibrary
{
    /// <summary>
    /// Texts shared with the client that reads the schedule data.
    /// </summary>
    public class CommonStrings
    {
        /// <summary>
        /// Two signs, so that a single one typed by the user does not split a field.
        /// </summary>
        public const string MainSplitSTR = "||";
        /// <summary>
        /// Hour and minute of a start time.
        /// </summary>
        public const string TimeFormat = " {0:00}:{1:00}";

        #region Schedule types returned by GetScheduleType
        public const string AutoIt_Schedule_OneTime = "One Time";
        public const string AutoIt_Schedule_Daily = "Daily";
        public const string AutoIt_Schedule_Weekly = "Weekly";
        public const string AutoIt_Schedule_Monthly = "Monthly";
        public const string AutoIt_Schedule_Monthly_DOW = "Monthly Day Of Week";
        public const string AutoIt_Schedule_InactiveComputer = "Inactive Computer";
        public const string AutoIt_Schedule_OnUserLogon = "On User Logon";
        public const string AutoIt_Schedule_OnSystemBoot = "On System Boot";
        #endregion
    }
}
