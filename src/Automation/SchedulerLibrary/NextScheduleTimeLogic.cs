/*
 * Computes when a date/time schedule should next fire and returns that moment as text in
 * Routines.SchDateTimeFormat. GetNextRunTime dispatches on the schedule kind. One-time and daily
 * schedules are worked out here from the stored start time, while weekly and monthly kinds take
 * candidate dates from WeeklySchedule or MonthlySchedule. Every path can fall back to
 * FindNextRunTimeWithRepeat, which places a run inside the repeat window of an occurrence that has
 * already begun. Each method catches its own exceptions, logs them and returns what it has, so a
 * failure shows up as an empty string. The isMatchSchedules field is read by all three
 * calculations and moves "now" one minute back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Automation.SchedulerLibrary
{
    /// <summary>
    /// Works out next run times as Routines.SchDateTimeFormat strings; GetNextRunTime gives
    /// DateTime.MinValue's text when there is no next run.
    /// </summary>
    public class NextScheduleTimeLogic
    {
        /// <summary>
        /// When true, every calculation treats now as one minute earlier, so a run that fell due
        /// within the last minute is still reported rather than skipped; it is read on each call,
        /// so set it before calling.
        /// </summary>
        public bool isMatchSchedules;

        public NextScheduleTimeLogic()
        {
            this.isMatchSchedules = false;
        }
        /// <summary>
        /// Get the next scheduled datetime for the shedule
        /// </summary>
        /// <param name="schedule">Schedule to be executed</param>
        /// <returns>Next scheduled datetime</returns>
        public string GetNextRunTime(TaskStructure.ScheduleInfo schedule)
        {
            string nextSchTime = string.Empty;
            try
            {
                // Only DateTime schedules are worked out, and any other SchType leaves the result
                // empty; Weekly, Monthly and MonthlyDOW share one path because all three get their
                // candidate dates from a helper class.
                if (schedule.Type == TaskStructure.ScheduleInfo.SchType.DateTime)
                {
                    switch (schedule.DateTimeScheduleInfo.Type)
                    {
                        case TaskStructure.ScheduleInfo.DateTimeSchType.OneTimeOnly:
                            nextSchTime = GetNextRunTime_OneTimeOnly(schedule);
                            break;
                        case TaskStructure.ScheduleInfo.DateTimeSchType.Daily:
                            nextSchTime = GetNextRunTime_Daily(schedule);
                            break;
                        case TaskStructure.ScheduleInfo.DateTimeSchType.Weekly:
                        case TaskStructure.ScheduleInfo.DateTimeSchType.Monthly:
                        case TaskStructure.ScheduleInfo.DateTimeSchType.MonthlyDOW:
                            nextSchTime = GetNextRunTime_WeeklyOrMonthly(schedule);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, ex.Message);
            }
            // An empty result, from an unhandled schedule type, an expired end date, no remaining
            // run or a caught exception, becomes DateTime.MinValue's text, so callers always get a
            // value in the same format.
            if (string.IsNullOrEmpty(nextSchTime))
            {
                nextSchTime = DateTime.MinValue.ToString(Routines.SchDateTimeFormat, Routines.SchCultureInfo);
            }
            else if (schedule.Type == TaskStructure.ScheduleInfo.SchType.DateTime && schedule.DateTimeScheduleInfo != null)
            {
                Logger.Write(SchedulerModules.SchedulerService, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, string.Format("Schedule Name={0}, Schedule Type={1}, Next Execute Time = {2}",
                    schedule.Argument, schedule.DateTimeScheduleInfo.Type, nextSchTime));
            }
            return nextSchTime;
        }

        /// <summary>
        /// Gets the next scheduled datetime for the One Time Only Scheduler
        /// </summary>
        /// <param name="schedule">Schedule to be executed</param>
        /// <returns>Next scheduled datetime</returns>
        public string GetNextRunTime_OneTimeOnly(TaskStructure.ScheduleInfo schedule)
        {
            string nextSchTime = string.Empty;
            try
            {
                TaskStructure.DateTimeScheduleInfo dtSchInfo = schedule.DateTimeScheduleInfo;
                DateTime currentDateTime = DateTime.Now;
                if (dtSchInfo == null)
                    return string.Empty;
                // Example: start 09:00 and now 09:00:40 with the flag set gives a current time of
                // 08:59:40, so the start still counts as ahead and is returned.
                if (isMatchSchedules)
                    currentDateTime = currentDateTime.AddMinutes(-1);
                // A start that fails to parse leaves previousSchDateTime at DateTime.MinValue,
                // which counts as long past, so the repeat check below finds nothing and the
                // result is empty.
                DateTime.TryParseExact(dtSchInfo.StartDateTime, Routines.SchDateTimeFormat, Routines.SchCultureInfo, System.Globalization.DateTimeStyles.None, out DateTime previousSchDateTime);
                // A start still in the future is returned as stored, in Routines.SchDateTimeFormat.
                if (previousSchDateTime.Date > currentDateTime.Date ||
                    (previousSchDateTime.Date == currentDateTime.Date && previousSchDateTime.TimeOfDay > currentDateTime.TimeOfDay))
                {
                    nextSchTime = dtSchInfo.StartDateTime;
                    return nextSchTime;
                }
                // A start that has already passed can still yield a run inside its repeat window;
                // otherwise the one-time schedule has no next run.
                nextSchTime = FindNextRunTimeWithRepeat(dtSchInfo, previousSchDateTime, currentDateTime);
                if (!string.IsNullOrEmpty(nextSchTime))
                    return nextSchTime;
            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, ex.Message);
            }
            return nextSchTime;
        }

        /// <summary>
        /// Gets the next scheduled datetime for the Daily Scheduler
        /// </summary>
        /// <param name="schedule">Schedule to be executed</param>
        /// <returns>Next scheduled datetime</returns>
        public string GetNextRunTime_Daily(TaskStructure.ScheduleInfo schedule)
        {
            string nextSchTime = string.Empty;
            try
            {
                DateTime nextDateTime = DateTime.MinValue;
                DateTime currentDateTime = DateTime.Now;
                TaskStructure.DateTimeScheduleInfo dtSchInfo = schedule.DateTimeScheduleInfo;
                if (dtSchInfo == null)
                {
                    return string.Empty;
                }
                if (isMatchSchedules)
                {
                    currentDateTime = currentDateTime.AddMinutes(-1);
                }

                DateTime.TryParseExact(dtSchInfo.StartDateTime, Routines.SchDateTimeFormat, Routines.SchCultureInfo, System.Globalization.DateTimeStyles.None, out DateTime previousSchDateTime);
                // The end date counts only when HasEndDate is set, so a schedule without one keeps
                // running whatever EndDate holds.
                DateTime.TryParseExact(dtSchInfo.EndDate, Routines.SchDateFormat, Routines.SchCultureInfo, System.Globalization.DateTimeStyles.None, out DateTime endDate);

                // A HasEndDate schedule whose EndDate fails to parse gets DateTime.MinValue here
                // and so counts as already ended.
                if (dtSchInfo.HasEndDate && endDate < currentDateTime.Date)
                {
                    return string.Empty;
                }
                // Before the first run, the stored start text is returned unchanged.
                if (previousSchDateTime.Date > currentDateTime.Date ||
                    (previousSchDateTime.Date == currentDateTime.Date && previousSchDateTime.TimeOfDay > currentDateTime.TimeOfDay))
                {
                    nextSchTime = dtSchInfo.StartDateTime;
                    return nextSchTime;
                }
                int totalDays = (int)(currentDateTime.Date - previousSchDateTime.Date).TotalDays;
                // pendingDays is how many days ago the latest run day was, with 0 meaning today is
                // a run day. Example: start 09:00 three days ago, DaysInterval 2, now 10:00 gives
                // totalDays 3 and pendingDays 1, so yesterday 09:00 was the last run day. A
                // DaysInterval of zero throws here, which is caught and gives an empty result.
                int pendingDays = totalDays % dtSchInfo.DaysInterval;
                // Only an occurrence today or yesterday can have a repeat window still reaching
                // now, so older ones go straight to the next run day.
                if (pendingDays <= 1)
                {
                    // With a one-day interval and today's start time still ahead, the last run was
                    // yesterday. Setting pendingDays to 1 makes the repeat check use yesterday and
                    // makes remainingDays come out as 0, which is today. Example: start 09:00 and
                    // now 08:00 give today 09:00.
                    if (pendingDays == 0 && dtSchInfo.DaysInterval == 1 && previousSchDateTime.TimeOfDay >= currentDateTime.TimeOfDay)
                    {
                        pendingDays = 1;
                    }
                    DateTime previousNextDateTime = currentDateTime.Date.AddDays(-pendingDays) + previousSchDateTime.TimeOfDay;
                    // For intervals above one, today's occurrence that is still ahead is returned
                    // directly; a one-day interval reaches here with pendingDays 0 only after
                    // today's time has passed.
                    if (pendingDays == 0 && previousNextDateTime >= currentDateTime)
                    {
                        nextSchTime = previousNextDateTime.ToString(Routines.SchDateTimeFormat, Routines.SchCultureInfo);
                        return nextSchTime;
                    }
                    // If the last occurrence's repeat window of RepeatDuration minutes still
                    // covers now, the next repeat inside it is tried before moving to the next run
                    // day.
                    if (previousNextDateTime.AddMinutes(dtSchInfo.RepeatDuration) >= currentDateTime)
                    {
                        nextSchTime = FindNextRunTimeWithRepeat(dtSchInfo, previousNextDateTime, currentDateTime);
                        if (!string.IsNullOrEmpty(nextSchTime))
                            return nextSchTime;
                    }
                }
                // Continuing the example: remainingDays is 2 - 1 = 1, so the next run is tomorrow
                // 09:00, in step with the runs three days ago and yesterday.
                int remainingDays = dtSchInfo.DaysInterval - pendingDays;
                nextDateTime = currentDateTime.Date.AddDays(remainingDays) + previousSchDateTime.TimeOfDay;
                // A next run day after the end date means the schedule has finished, and
                // nextSchTime is still empty at this point.
                if (dtSchInfo.HasEndDate && nextDateTime.Date > endDate)
                    return nextSchTime;
                nextSchTime = nextDateTime.ToString(Routines.SchDateTimeFormat, Routines.SchCultureInfo);
                Logger.Write(SchedulerModules.SchedulerService, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, string.Format("Schedule Name={0}, Daily Next Execute Time = {1}",
                    schedule.Argument, nextSchTime));
            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, ex.Message);
            }
            return nextSchTime;
        }

        /// <summary>
        /// Returns the next repeat after an occurrence at previousSchDateTime, or empty when
        /// repeating is off, the occurrence is more than a day old, or the window has closed. The
        /// repeat lands on the following multiple of RepeatInterval minutes from the occurrence,
        /// with now's seconds dropped. Example: occurrence 09:00, now 09:07:30, RepeatInterval 5,
        /// RepeatDuration 60: 7 minutes have elapsed, 7 % 5 = 2, 3 minutes are pending, so the
        /// repeat is 09:10:00, which is 10 minutes in, under 60, and is returned. A RepeatInterval
        /// of zero throws, which is caught and gives empty.
        /// </summary>
        public string FindNextRunTimeWithRepeat(TaskStructure.DateTimeScheduleInfo dtSchInfo, DateTime previousSchDateTime, DateTime currentDateTime)
        {
            string nextSchTime = string.Empty;
            try
            {
                if (dtSchInfo.IsRepeatOn)
                {
                    if ((currentDateTime - previousSchDateTime).TotalDays <= 1)
                    {
                        if ((int)(currentDateTime - previousSchDateTime).TotalMinutes < dtSchInfo.RepeatDuration)
                        {
                            int remainingMins = (int)(currentDateTime - previousSchDateTime).TotalMinutes % dtSchInfo.RepeatInterval;
                            int pendingMins = dtSchInfo.RepeatInterval - remainingMins;
                            DateTime repeatDateTime = currentDateTime.AddMinutes(pendingMins).AddSeconds(-currentDateTime.Second);
                            if ((repeatDateTime - previousSchDateTime).TotalDays < 1)
                            {
                                // The candidate must itself fall within one day and strictly
                                // within RepeatDuration minutes of the occurrence, so a repeat
                                // that would land at or after the window's end gives no result.
                                if ((int)(repeatDateTime - previousSchDateTime).TotalMinutes < dtSchInfo.RepeatDuration)
                                {
                                    nextSchTime = repeatDateTime.ToString(Routines.SchDateTimeFormat, Routines.SchCultureInfo);
                                    return nextSchTime;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, ex.Message);
            }
            return nextSchTime;
        }
        /// <summary>
        /// Gets the next scheduled datetime for the Weekly or Monthly Scheduler
        /// </summary>
        /// <param name="schedule">Schedule to be executed</param>
        /// <returns>Next scheduled datetime</returns>
        public string GetNextRunTime_WeeklyOrMonthly(TaskStructure.ScheduleInfo schedule)
        {
            string nextSchTime = string.Empty;
            try
            {
                DateTime nextDateTime = DateTime.MinValue;
                TaskStructure.DateTimeScheduleInfo dtSchInfo = schedule.DateTimeScheduleInfo;
                DateTime currentDateTime = DateTime.Now;
                List<DateTime> lstMatchingDates = null;
                if (dtSchInfo == null)
                    return string.Empty;
                if (isMatchSchedules)
                {
                    currentDateTime = currentDateTime.AddMinutes(-1);
                }
                DateTime.TryParseExact(dtSchInfo.StartDateTime, Routines.SchDateTimeFormat, Routines.SchCultureInfo, System.Globalization.DateTimeStyles.None, out DateTime previousSchDateTime);
                DateTime.TryParseExact(dtSchInfo.EndDate, Routines.SchDateFormat, Routines.SchCultureInfo, System.Globalization.DateTimeStyles.None, out DateTime endDate);

                // As for daily schedules, the end date counts only when HasEndDate is set.
                if (dtSchInfo.HasEndDate && endDate < currentDateTime.Date)
                {
                    return string.Empty;
                }

                if (dtSchInfo.Type == TaskStructure.ScheduleInfo.DateTimeSchType.Weekly)
                {
                    WeeklySchedule weeklySch = new WeeklySchedule();
                    lstMatchingDates = weeklySch.GetMatchingDates(dtSchInfo);
                }
                else if (dtSchInfo.Type == TaskStructure.ScheduleInfo.DateTimeSchType.Monthly || dtSchInfo.Type == TaskStructure.ScheduleInfo.DateTimeSchType.MonthlyDOW)
                {
                    MonthlySchedule monthlySch = new MonthlySchedule();
                    lstMatchingDates = monthlySch.GetMatchingDates(dtSchInfo);
                }

                // No helper for the type, or a null list from the helper, means there is no next
                // run.
                if (lstMatchingDates == null)
                {
                    return string.Empty;
                }
                int count = lstMatchingDates.Count();
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // The first candidate later than now and not past the end date wins, so
                        // list order decides the result; candidates past the end date are skipped
                        // without ending the search.
                        if (lstMatchingDates[i] > currentDateTime)
                        {
                            if (dtSchInfo.HasEndDate && lstMatchingDates[i].Date > endDate)
                            {
                                continue;
                            }
                            nextSchTime = lstMatchingDates[i].ToString(Routines.SchDateTimeFormat, Routines.SchCultureInfo);
                            return nextSchTime;
                        }
                        // Only the first two candidates that are not later than now get the
                        // repeat-window check and the same-day check; later past candidates are
                        // passed over.
                        if (i == 0 || i == 1)
                        {
                            if (lstMatchingDates[i].AddMinutes(dtSchInfo.RepeatDuration) >= currentDateTime)
                            {
                                nextSchTime = FindNextRunTimeWithRepeat(dtSchInfo, lstMatchingDates[i], currentDateTime);
                                if (!string.IsNullOrEmpty(nextSchTime))
                                    return nextSchTime;
                            }
                            // The same-day test compares the schedule's start time of day, not the
                            // candidate's, with now's time of day.
                            if (lstMatchingDates[i].Date > currentDateTime.Date ||
                                (lstMatchingDates[i].Date == currentDateTime.Date && previousSchDateTime.TimeOfDay > currentDateTime.TimeOfDay))
                            {
                                if (dtSchInfo.HasEndDate && lstMatchingDates[i].Date > endDate)
                                {
                                    continue;
                                }
                                nextSchTime = lstMatchingDates[i].ToString(Routines.SchDateTimeFormat, Routines.SchCultureInfo);

                                return nextSchTime;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, ex.Message);
            }
            return nextSchTime;
        }
    }
}
