using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Automation.SchedulerLibrary
{
    /// <summary>
    /// Lists the run times of a monthly or monthly-day-of-week schedule for NextScheduleTimeLogic.
    /// </summary>
    public class MonthlySchedule
    {
        /// <summary>
        /// Monthly runs on day MonthlyDayOfMonth of each month named in MonthsOfYear, so a month
        /// without that day has no run. MonthlyDOW runs, in each named month, on the
        /// MonthlyWeekOfMonth-th occurrence (LastWeek is the last one) of each day in
        /// MonthlyDayOfWeek.
        /// </summary>
        public List<DateTime> GetMatchingDates(TaskStructure.DateTimeScheduleInfo dtSchInfo)
        {
            string[] monthNames = CultureInfo.InvariantCulture.DateTimeFormat.MonthNames;
            List<int> months = WeeklySchedule.SplitNames(dtSchInfo.MonthsOfYear).Select(name => Array.FindIndex(monthNames, month => string.Equals(month, name, StringComparison.OrdinalIgnoreCase)) + 1).ToList();

            if (dtSchInfo.Type == TaskStructure.ScheduleInfo.DateTimeSchType.Monthly)
                return WeeklySchedule.GetRunTimes(dtSchInfo, (date, start) => months.Contains(date.Month) && date.Day == dtSchInfo.MonthlyDayOfMonth);

            // DaysOfTheWeek numbers Sunday as 1 and doubles for each day after it.
            return WeeklySchedule.GetRunTimes(dtSchInfo, (date, start) => months.Contains(date.Month) &&
                (dtSchInfo.MonthlyDayOfWeek & (1 << (int)date.DayOfWeek)) != 0 &&
                (dtSchInfo.MonthlyWeekOfMonth == (int)TaskStructure.ScheduleInfo.WhichWeek.LastWeek ? date.AddDays(7).Month != date.Month : (date.Day - 1) / 7 + 1 == dtSchInfo.MonthlyWeekOfMonth));
        }
    }
}
