using System;
using System.Collections.Generic;
using System.Linq;

namespace Automation.SchedulerLibrary
{
    /// <summary>
    /// Lists the run times of a weekly schedule for NextScheduleTimeLogic.
    /// </summary>
    public class WeeklySchedule
    {
        /// <summary>
        /// Runs on the days named in WeekDays, in every WeeksInterval-th week from the start date;
        /// week n holds days 7n to 7n+6 after the start, and an interval of 0 or 1 is every week.
        /// </summary>
        public List<DateTime> GetMatchingDates(TaskStructure.DateTimeScheduleInfo dtSchInfo)
        {
            List<DayOfWeek> days = SplitNames(dtSchInfo.WeekDays).Select(name => (DayOfWeek)Enum.Parse(typeof(DayOfWeek), name, true)).ToList();
            return GetRunTimes(dtSchInfo, (date, start) => days.Contains(date.DayOfWeek) &&
                (dtSchInfo.WeeksInterval <= 1 || (date - start.Date).Days / 7 % dtSchInfo.WeeksInterval == 0));
        }

        /// <summary>
        /// Run times (a run day plus the start's time of day) in ascending order, from yesterday or
        /// the start date, whichever is later, to a year and a month after that day, which holds
        /// the next run of a schedule that runs once a year. Yesterday is kept because its run may
        /// still be inside its repeat window.
        /// </summary>
        internal static List<DateTime> GetRunTimes(TaskStructure.DateTimeScheduleInfo dtSchInfo, Func<DateTime, DateTime, bool> isRunDay)
        {
            List<DateTime> runTimes = new List<DateTime>();
            DateTime start = DateTime.ParseExact(dtSchInfo.StartDateTime, Routines.SchDateTimeFormat, Routines.SchCultureInfo);
            DateTime first = start.Date > DateTime.Today.AddDays(-1) ? start.Date : DateTime.Today.AddDays(-1);
            for (DateTime date = first; date <= first.AddYears(1).AddMonths(1); date = date.AddDays(1))
            {
                if (isRunDay(date, start))
                    runTimes.Add(date + start.TimeOfDay);
            }
            return runTimes;
        }

        /// <summary>
        /// Splits "Monday, Friday" into its trimmed names.
        /// </summary>
        internal static IEnumerable<string> SplitNames(string names)
        {
            return (names ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(name => name.Trim());
        }
    }
}
