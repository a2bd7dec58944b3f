/*
 * Turns a schedule's settings into one English sentence for display.
 * GetDateTimeScheduleDescription parses the stored start and end strings with
 * Routines.SchCultureInfo. It then builds a time-of-day part, an optional recurrence part chosen
 * by schedule type, and a date part, and joins them. AbbreviateNames and GetWeekText supply the
 * short day, month and week words. GetSystemScheduleDescription maps the idle, logon and startup
 * kinds to fixed labels, and both public methods return an empty string when an error is caught.
 */
using System;
using System.Collections.Generic;
using Automation.SchedulerLibrary;
using System.Diagnostics;
using System.Linq;

namespace ScheduleDescriptions
{
    class ScheduleDescriptionBuilder
    {
        public string GetDateTimeScheduleDescription(TaskStructure.DateTimeScheduleInfo scheduleInfo)
        {
            string result = string.Empty;
            try
            {
                string repeat = string.Empty;
                string span = string.Empty;
                // The end date is shown only when the flag is set and the text is present. An end
                // date whose date part equals that of DateTime.MaxValue counts as no end.
                if (!string.IsNullOrEmpty(scheduleInfo.EndDate) && scheduleInfo.HasEndDate)
                {
                    DateTime dateTime;
                    // "d" is the culture's short date pattern; text that does not parse leaves
                    // dateTime at DateTime.MinValue, which still differs from the MaxValue date.
                    DateTime.TryParseExact(scheduleInfo.EndDate, "d", Routines.SchCultureInfo, System.Globalization.DateTimeStyles.None, out dateTime);
                    if (dateTime.Date != DateTime.MaxValue.Date)
                    {
                        span = ", ended on " + dateTime.ToShortDateString();
                    }
                }
                
                DateTime startDateTime;
                // "G" is the culture's general date and long time pattern; only the clock time and
                // the short date of the result are used below.
                DateTime.TryParseExact(scheduleInfo.StartDateTime, "G", Routines.SchCultureInfo, System.Globalization.DateTimeStyles.None, out startDateTime);
                string timeOfDay = startDateTime.ToString("hh:mm:ss tt", Routines.SchCultureInfo);
                string atTime = string.Format("Schedule will be used on {0}", timeOfDay);

                string schedule = string.Format(" on {0}{1}", startDateTime.ToShortDateString(), span);
                string during = string.Empty;
                // Repeat values are in minutes and are shown in hours when they divide by 60. An
                // interval of 120 and a duration of 90 give "repeat every 2 hour(s) starting from
                // 08:00:00 AM for 90 minutes". This text replaces the "Schedule will be used on"
                // opening entirely.
                if (scheduleInfo.RepeatInterval > 0)
                {
                    string onDuration = string.Empty;
                    if (scheduleInfo.RepeatDuration % 60 == 0)
                        onDuration = string.Format("for {0} hour(s)", scheduleInfo.RepeatDuration / 60);
                    else
                        onDuration = string.Format("for {0} minutes", scheduleInfo.RepeatDuration);

                    if (scheduleInfo.RepeatInterval % 60 == 0)
                        repeat = string.Format("repeat every {0} hour(s)", scheduleInfo.RepeatInterval / 60);
                    else
                        repeat = string.Format("repeat every {0} minutes", scheduleInfo.RepeatInterval);
                    atTime = String.Format("{0} starting from {1} {2}", repeat, timeOfDay, onDuration);
                }

                // Only the types listed here add a recurrence part, and types not listed keep
                // during empty. OneTimeOnly also drops any end-date text from the date part.
                switch (scheduleInfo.Type)
                {
                    case TaskStructure.ScheduleInfo.DateTimeSchType.OneTimeOnly:
                        schedule = " on " + startDateTime.ToShortDateString();
                        break;
                    case TaskStructure.ScheduleInfo.DateTimeSchType.Daily:
                        repeat = scheduleInfo.DaysInterval <= 1 ? "daily" : String.Format("every {0} days", scheduleInfo.DaysInterval);
                        during = string.Format("schedule will run {0}", repeat);
                        break;
                    case TaskStructure.ScheduleInfo.DateTimeSchType.Weekly:
                        string days = AbbreviateNames(scheduleInfo.WeekDays);
                        repeat = scheduleInfo.WeeksInterval <= 1 ? "weekly" : String.Format("every {0} weeks", scheduleInfo.WeeksInterval);
                        // Weekly example: WeekDays "Monday, Wednesday" with WeeksInterval 2 gives
                        // "schedule will run every 2 weeks on Mon,Wed of every week".
                        during = string.Format("schedule will run {1} on {0} of every week", days, repeat);
                        break;
                    case TaskStructure.ScheduleInfo.DateTimeSchType.Monthly:
                        repeat = "day " + scheduleInfo.MonthlyDayOfMonth;
                        string months = AbbreviateNames(scheduleInfo.MonthsOfYear);
                        // Monthly example: MonthlyDayOfMonth 15 with all twelve months gives
                        // "schedule will run on day 15 for months every month".
                        during = string.Format("schedule will run on {0} for months {1}", repeat, months);
                        break;
                    case TaskStructure.ScheduleInfo.DateTimeSchType.MonthlyDOW:
                        // The stored integers are cast to the week and weekday enums; a week value
                        // with no case in GetWeekText gives empty text.
                        string week = GetWeekText((TaskStructure.ScheduleInfo.WhichWeek)scheduleInfo.MonthlyWeekOfMonth);
                        string day = ((TaskStructure.ScheduleInfo.DaysOfTheWeek)scheduleInfo.MonthlyDayOfWeek).ToString();
                        day = AbbreviateNames(day);
                        repeat = String.Format("{0} on {1}", week, day);
                        days = AbbreviateNames(scheduleInfo.MonthsOfYear);
                        during = String.Format("schedule will run on {0} for months of {1}", repeat, days);
                        break;
                }
                // The recurrence part, when there is one, follows the time part after a comma.
                result = atTime + (string.IsNullOrEmpty(during) ? string.Empty : ", " + during) + schedule;
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
            // On an exception the empty initial result is returned, so a partly built description
            // is never shown.
            return result;
        }

        /// <summary>
        /// Splits on commas, trims each name and keeps its first three characters, joined by commas
        /// without spaces, so "January, March" gives "Jan,Mar". A list of exactly twelve names
        /// becomes "every month", and null or empty input gives an empty string. A name shorter
        /// than three characters throws in Substring; this is logged and the abbreviations built so
        /// far are returned.
        /// </summary>
        private string AbbreviateNames(string names)
        {
            string abbreviations = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(names))
                {
                    int count = 0;
                    List<string> nameList = names.Split(new char[] { ',' }).ToList();
                    if (nameList.Count == 12)
                    {
                        return "every month";
                    }
                    foreach (string name in nameList)
                    {
                        abbreviations += name.Trim().Substring(0, 3);
                        count++;
                        // The count check puts a comma after every name except the last.
                        if (count != nameList.Count && nameList.Count > 1)
                        {
                            abbreviations += ",";
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
            return abbreviations;
        }

        private string GetWeekText(TaskStructure.ScheduleInfo.WhichWeek week)
        {
            string weekText = string.Empty;
            // A value without a case returns an empty string.
            switch (week)
            {
                case TaskStructure.ScheduleInfo.WhichWeek.FirstWeek:
                    weekText = "first week";
                    break;
                case TaskStructure.ScheduleInfo.WhichWeek.SecondWeek:
                    weekText = "second week";
                    break;
                case TaskStructure.ScheduleInfo.WhichWeek.ThirdWeek:
                    weekText = "third week";
                    break;
                case TaskStructure.ScheduleInfo.WhichWeek.FourthWeek:
                    weekText = "fourth week";
                    break;
                case TaskStructure.ScheduleInfo.WhichWeek.LastWeek:
                    weekText = "last week";
                    break;
            }
            return weekText;
        }

        public string GetSystemScheduleDescription(TaskStructure.SystemScheduleInfo scheduleInfo)
        {
            string description = string.Empty;
            try
            {
                // A type without a case gives an empty string.
                switch (scheduleInfo.Type)
                {
                    case TaskStructure.ScheduleInfo.SystemSchType.Idle:
                        description = "Idle Computer";
                        break;
                    case TaskStructure.ScheduleInfo.SystemSchType.Logon:
                        description = "User Logon";
                        break;
                    case TaskStructure.ScheduleInfo.SystemSchType.Startup:
                        description = "System Startup";
                        break;
                }
            }
            catch
            {
            }
            return description;
        }
    }
}
