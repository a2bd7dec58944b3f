using System;
using System.Xml.Serialization;

namespace TaskStructure
{
    /// <summary>
    /// One serialized schedule: what it runs (Argument, the task path) and when, through either
    /// DateTimeScheduleInfo or SystemScheduleInfo as Type says.
    /// </summary>
    public class ScheduleInfo
    {
        public enum SchType { DateTime, System }

        public enum SystemSchType { Idle, Logon, Startup }

        public enum DateTimeSchType { OneTimeOnly, Daily, Weekly, Monthly, MonthlyDOW }

        /// <summary>
        /// Numbered as in the Task Scheduler, so MonthlyWeekOfMonth holds these values.
        /// </summary>
        public enum WhichWeek { FirstWeek = 1, SecondWeek = 2, ThirdWeek = 3, FourthWeek = 4, LastWeek = 5 }

        /// <summary>
        /// MonthlyDayOfWeek holds these flags; ToString of a combination gives "Monday, Friday".
        /// </summary>
        [Flags]
        public enum DaysOfTheWeek { Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64 }

        public enum SchSource { Client, ControlRoom }

        public enum Stage { Waiting }

        [XmlAttribute]
        public string Name;
        [XmlElement]
        public string Description;
        [XmlAttribute]
        public SchType Type;
        [XmlAttribute]
        public SchSource Source;
        [XmlElement]
        public string Status;
        /// <summary>
        /// The path of the scheduled task.
        /// </summary>
        [XmlElement]
        public string Argument;
        [XmlElement]
        public string TargetPath;
        [XmlElement]
        public string LastRunTime;
        [XmlElement]
        public DateTimeScheduleInfo DateTimeScheduleInfo;
        [XmlElement]
        public SystemScheduleInfo SystemScheduleInfo;
    }
}
