using System;
using System.Xml.Serialization;

namespace TaskStructure
{
    /// <summary>
    /// Serialized part of a schedule that fires at calendar times. Dates are stored as text in
    /// Routines.SchDateTimeFormat and Routines.SchDateFormat with the invariant culture.
    /// </summary>
    public class DateTimeScheduleInfo
    {
        [XmlAttribute]
        public ScheduleInfo.DateTimeSchType Type;
        /// <summary>
        /// First run, in Routines.SchDateTimeFormat.
        /// </summary>
        [XmlElement]
        public string StartDateTime;
        /// <summary>
        /// Last day, in Routines.SchDateFormat. A schedule with no end stores DateTime.MaxValue's
        /// date and HasEndDate false.
        /// </summary>
        [XmlElement]
        public string EndDate;
        [XmlElement]
        public bool HasEndDate;
        [XmlElement]
        public bool IsRepeatOn;
        /// <summary>
        /// Minutes between repeats.
        /// </summary>
        [XmlElement]
        public int RepeatInterval;
        /// <summary>
        /// Minutes that the repeats go on for after each run.
        /// </summary>
        [XmlElement]
        public int RepeatDuration;
        [XmlElement]
        public int DaysInterval;
        /// <summary>
        /// Day names, for example "Monday, Friday".
        /// </summary>
        [XmlElement]
        public string WeekDays;
        [XmlElement]
        public int WeeksInterval;
        [XmlElement]
        public int MonthlyDayOfMonth;
        /// <summary>
        /// Month names, for example "January, July".
        /// </summary>
        [XmlElement]
        public string MonthsOfYear;
        /// <summary>
        /// A ScheduleInfo.WhichWeek value.
        /// </summary>
        [XmlElement]
        public int MonthlyWeekOfMonth;
        /// <summary>
        /// ScheduleInfo.DaysOfTheWeek flags.
        /// </summary>
        [XmlElement]
        public int MonthlyDayOfWeek;
    }
}
