/*
 * Checks that NextScheduleTimeLogic.GetNextRunTime finds the next run of date-time schedules:
 * one-time, daily with an interval, a repeat window or an end date, weekly with an interval,
 * monthly by day of month and by weekday of month. Each test builds a DateTimeScheduleInfo with
 * At, sets the fields of its type and passes it to NextRun, which wraps it in a ScheduleInfo.
 * Expected times are worked out from today or now and formatted with LibraryTest.Stamp, so the
 * results are compared as text and hold on any day.
 */
using System;
using System.Globalization;
using Automation.SchedulerLibrary;
using TaskStructure;
using Xunit;

namespace SchedulerLibrary.Tests
{
    /// <summary>
    /// Every schedule is built relative to now, so the expected run times hold on any day.
    /// </summary>
    public class NextRunTimeTests
    {
        private static readonly TimeSpan AtNineThirty = new TimeSpan(9, 30, 0);
        /// <summary>
        /// The text GetNextRunTime returns when no run lies ahead; it is DateTime.MinValue in the
        /// month-first format of the other results.
        /// </summary>
        private const string NoRun = "01/01/0001 00:00:00";

        private static string NextRun(DateTimeScheduleInfo when)
        {
            // The ?? operator replaces only null, so when no end is set the schedule ends at
            // DateTime.MaxValue. An empty string set by a test is kept, which lets the daily and
            // weekly tests check that an empty end date gives the same run as a distant one.
            when.EndDate = when.EndDate ?? DateTime.MaxValue.ToString(Routines.SchDateFormat, CultureInfo.InvariantCulture);
            // Type DateTime makes GetNextRunTime read DateTimeScheduleInfo; the name "s" plays no
            // part in the result.
            ScheduleInfo schedule = new ScheduleInfo { Name = "s", Type = ScheduleInfo.SchType.DateTime, DateTimeScheduleInfo = when };
            return new NextScheduleTimeLogic().GetNextRunTime(schedule);
        }

        private static DateTimeScheduleInfo At(ScheduleInfo.DateTimeSchType type, DateTime start)
        {
            // The start is stored as text through Stamp, the same format the expected results use.
            return new DateTimeScheduleInfo { Type = type, StartDateTime = LibraryTest.Stamp(start) };
        }

        [Fact]
        public void OneTime_RunsAtItsStartOnlyWhileThatIsAhead()
        {
            // Tomorrow at 9:30 is ahead whatever the time today; two days earlier, yesterday at
            // 9:30, is behind, so the second call gives NoRun.
            DateTime tomorrow = DateTime.Today.AddDays(1) + AtNineThirty;

            Assert.Equal(LibraryTest.Stamp(tomorrow), NextRun(At(ScheduleInfo.DateTimeSchType.OneTimeOnly, tomorrow)));
            Assert.Equal(NoRun, NextRun(At(ScheduleInfo.DateTimeSchType.OneTimeOnly, tomorrow.AddDays(-2))));
        }

        [Fact]
        public void Daily_EveryTwoDays_RunsOnTheNextDayOfTheInterval()
        {
            // Starting three days ago with DaysInterval 2, runs fall on day -3, day -1, day +1 and
            // so on. Today is not a run day, so the next run is tomorrow at 14:30 at any hour of
            // today.
            DateTimeScheduleInfo when = At(ScheduleInfo.DateTimeSchType.Daily, DateTime.Today.AddDays(-3) + new TimeSpan(14, 30, 0));
            when.DaysInterval = 2;

            Assert.Equal(LibraryTest.Stamp(DateTime.Today.AddDays(1) + new TimeSpan(14, 30, 0)), NextRun(when));
            when.EndDate = "";
            Assert.Equal(LibraryTest.Stamp(DateTime.Today.AddDays(1) + new TimeSpan(14, 30, 0)), NextRun(when));
        }

        [Fact]
        public void Daily_InsideItsRepeatWindow_RunsAtTheNextTick()
        {
            DateTime now = DateTime.Now;
            // The start is cut to whole minutes and set 20 minutes back, so now lies between 20
            // and 21 minutes after it. Repeating every 15 minutes for 60 gives ticks at +0, +15,
            // +30, +45 and +60, and the next one is +30.
            DateTime start = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes(-20);
            DateTimeScheduleInfo when = At(ScheduleInfo.DateTimeSchType.Daily, start);
            when.DaysInterval = 1;
            when.IsRepeatOn = true;
            when.RepeatInterval = 15;
            when.RepeatDuration = 60;

            Assert.Equal(LibraryTest.Stamp(start.AddMinutes(30)), NextRun(when));
        }

        [Fact]
        public void Daily_AfterItsEndDate_HasNoRun()
        {
            DateTimeScheduleInfo when = At(ScheduleInfo.DateTimeSchType.Daily, DateTime.Today.AddDays(-10) + AtNineThirty);
            when.DaysInterval = 1;
            when.HasEndDate = true;
            // The end date is yesterday, so no daily run is left even though the start and
            // interval would give one every day.
            when.EndDate = DateTime.Today.AddDays(-1).ToString(Routines.SchDateFormat, CultureInfo.InvariantCulture);

            Assert.Equal(NoRun, NextRun(when));
        }

        [Fact]
        public void Weekly_EveryTwoWeeks_SkipsTheWeekInBetween()
        {
            // This expectation counts seven-day blocks from the start a week ago. Today through
            // today+6 is the skipped block, so the listed weekdays next come at today+8 and
            // today+10, and the earlier one is returned.
            DateTimeScheduleInfo when = At(ScheduleInfo.DateTimeSchType.Weekly, DateTime.Today.AddDays(-7) + AtNineThirty);
            when.WeeksInterval = 2;
            // WeekDays is a comma-separated list of DayOfWeek names.
            when.WeekDays = DateTime.Today.AddDays(1).DayOfWeek + ", " + DateTime.Today.AddDays(3).DayOfWeek;

            Assert.Equal(LibraryTest.Stamp(DateTime.Today.AddDays(8) + AtNineThirty), NextRun(when));
            when.EndDate = "";
            Assert.Equal(LibraryTest.Stamp(DateTime.Today.AddDays(8) + AtNineThirty), NextRun(when));
        }

        [Fact]
        public void Monthly_OnThe31st_SkipsAMonthWithoutIt()
        {
            DateTimeScheduleInfo when = At(ScheduleInfo.DateTimeSchType.Monthly, DateTime.Today.AddYears(-1) + AtNineThirty);
            when.MonthlyDayOfMonth = 31;
            // April has no 31st, so only May 31 qualifies.
            when.MonthsOfYear = "April, May";
            DateTime expected = new DateTime(DateTime.Today.Year, 5, 31) + AtNineThirty;
            // Once May 31 at 9:30 has passed this year, the next run is in the following year.
            if (expected <= DateTime.Now) expected = expected.AddYears(1);

            Assert.Equal(LibraryTest.Stamp(expected), NextRun(when));
        }

        [Fact]
        public void MonthlyDayOfWeek_InTheLastWeek_RunsOnTheLastSuchDay()
        {
            DateTimeScheduleInfo when = At(ScheduleInfo.DateTimeSchType.MonthlyDOW, DateTime.Today.AddYears(-1) + AtNineThirty);
            when.MonthlyWeekOfMonth = (int)ScheduleInfo.WhichWeek.LastWeek;
            when.MonthlyDayOfWeek = (int)ScheduleInfo.DaysOfTheWeek.Saturday;
            when.MonthsOfYear = "February";
            // Falls back to the following year once this year's last Saturday of February at 9:30
            // is past.
            DateTime expected = LastSaturdayOfFebruary(DateTime.Today.Year);
            if (expected <= DateTime.Now) expected = LastSaturdayOfFebruary(DateTime.Today.Year + 1);

            Assert.Equal(LibraryTest.Stamp(expected), NextRun(when));
        }

        private static DateTime LastSaturdayOfFebruary(int year)
        {
            // The day before March 1 is the last day of February in leap and common years alike;
            // stepping back from there reaches a Saturday in at most six steps.
            DateTime day = new DateTime(year, 3, 1).AddDays(-1);
            while (day.DayOfWeek != DayOfWeek.Saturday) day = day.AddDays(-1);
            return day + AtNineThirty;
        }
    }
}
