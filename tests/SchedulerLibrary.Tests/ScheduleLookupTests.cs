/*
 * Checks the ScheduleRetrievalMethods lookups over Routines.TaskSchedulesDictionary after
 * schedules are written through ReadWriteTaskSchedules.AddUpdateSchedule. Each test first calls
 * LibraryTest.Start with a source type. In client mode, a schedule written for another user stays
 * out of the lookups. AddAll stores six schedules spread over four task files, and the tests look
 * them up by name, by name and file, by description, by type and by task. Others check the text
 * that GetScheduleType, GetScheduleData and GetIndividualScheduleData build; their fields are
 * joined with "||" and are compared after splitting.
 */
using System;
using System.IO;
using System.Linq;
using Automation.SchedulerLibrary;
using TaskStructure;
using Xunit;

namespace SchedulerLibrary.Tests
{
    public class ScheduleLookupTests : LibraryTest
    {
        [Fact]
        public void ClientMode_SeesOnlyTheCurrentUsersSchedules()
        {
            Start(Routines.ApplicationSourceType.Client);

            // An empty string from AddUpdateSchedule means the write succeeded.
            Assert.Equal("", ReadWriteTaskSchedules.AddUpdateSchedule(TaskPath(@"My Tasks\mine.atmx"), DateTimeSchedule("mine", @"My Tasks\mine.atmx", Daily(DateTime.Today))));
            // The extra user argument writes this schedule into that user's schedule file, which
            // the next assertion finds on disk.
            Assert.Equal("", ReadWriteTaskSchedules.AddUpdateSchedule(TaskPath(@"My Tasks\theirs.atmx"), DateTimeSchedule("theirs", @"My Tasks\theirs.atmx", Daily(DateTime.Today)), "someoneelse"));

            Assert.True(File.Exists(ScheduleFile("someoneelse", @"My Tasks\theirs.atmx")));
            Assert.Equal("mine", ScheduleRetrievalMethods.GetScheduleByName("mine").Schedule.Name);
            // A failed lookup returns a ScheduleInfoWithKey whose Schedule is null rather than
            // null itself.
            Assert.Null(ScheduleRetrievalMethods.GetScheduleByName("theirs").Schedule);
            Assert.Equal(new[] { "mine" }, ScheduleRetrievalMethods.GetScheduleNamesList());
        }

        private static void AddAll()
        {
            // The daily template is reused and switched to Weekly on Monday and Friday.
            DateTimeScheduleInfo weekly = Daily(DateTime.Today);
            weekly.Type = ScheduleInfo.DateTimeSchType.Weekly;
            weekly.WeekDays = "Monday, Friday";
            ScheduleInfo deployed = DateTimeSchedule("deployed", @"My Tasks\d.atmx", Daily(DateTime.Today));
            // This description is what GetSchedulesByDescription matches below.
            deployed.Description = Routines.DeployedTaskDescription;
            // "daily" and "weekly" share a.atmx, and "idle" and "logon" share b.atmx, so those
            // pairs each land in one schedule file.
            foreach (ScheduleInfo schedule in new[]
            {
                DateTimeSchedule("daily", @"My Tasks\a.atmx", Daily(DateTime.Today)),
                DateTimeSchedule("weekly", @"My Tasks\a.atmx", weekly),
                SystemSchedule("idle", @"My Tasks\b.atmx", ScheduleInfo.SystemSchType.Idle),
                SystemSchedule("logon", @"My Tasks\b.atmx", ScheduleInfo.SystemSchType.Logon),
                SystemSchedule("startup", @"My Tasks\c.atmx", ScheduleInfo.SystemSchType.Startup),
                deployed,
            })
            {
                // Argument holds the task path, which is also passed as the first parameter.
                Assert.Equal("", ReadWriteTaskSchedules.AddUpdateSchedule(schedule.Argument, schedule));
            }
        }

        private static string[] Names(System.Collections.Generic.IEnumerable<ScheduleInfoWithKey> schedules)
        {
            // Sorting by name makes the comparison independent of the order the dictionary yields
            // schedules.
            return schedules.Select(s => s.Schedule.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void Lookups_FindSchedulesByNameFileDescriptionTypeAndTask()
        {
            Start(Routines.ApplicationSourceType.Service);
            AddAll();
            string fileA = ScheduleFile(User, @"My Tasks\a.atmx");

            ScheduleInfoWithKey weekly = ScheduleRetrievalMethods.GetScheduleByName("weekly");
            // TaskScheduleKey indexes the TaskSchedules entry whose XML file holds the schedule.
            Assert.Equal(fileA, Routines.TaskSchedulesDictionary[weekly.TaskScheduleKey].GetScheduleXMLFilePath());
            Assert.Equal(weekly.TaskScheduleKey, ScheduleRetrievalMethods.GetScheduleByNameAndFilePath("weekly", fileA).TaskScheduleKey);
            // A right name in the wrong file finds nothing.
            Assert.Null(ScheduleRetrievalMethods.GetScheduleByNameAndFilePath("weekly", ScheduleFile(User, @"My Tasks\b.atmx")).Schedule);
            // Name lookup is case-sensitive: "Weekly" does not find "weekly".
            Assert.Null(ScheduleRetrievalMethods.GetScheduleByName("Weekly").Schedule);

            // Description lookup ignores case, since the upper-cased text still finds the deployed
            // schedule.
            Assert.Equal(new[] { "deployed" }, Names(ScheduleRetrievalMethods.GetSchedulesByDescription(Routines.DeployedTaskDescription.ToUpper())));
            // The deployed and weekly schedules both count as DateTime schedules.
            Assert.Equal(new[] { "daily", "deployed", "weekly" }, Names(ScheduleRetrievalMethods.GetSchedulesOfType(ScheduleInfo.SchType.DateTime)));
            Assert.Equal(new[] { "idle" }, Names(ScheduleRetrievalMethods.GetAllIdleSchedules()));
            Assert.Equal(new[] { "logon" }, Names(ScheduleRetrievalMethods.GetAllLogonSchedules()));
            Assert.Equal(new[] { "startup" }, Names(ScheduleRetrievalMethods.GetAllStartupSchedules()));

            // Without an argument every schedule name is listed; the order is not fixed, so the
            // names are sorted.
            Assert.Equal(new[] { "daily", "deployed", "idle", "logon", "startup", "weekly" }, ScheduleRetrievalMethods.GetScheduleNamesList().OrderBy(n => n));
            // With a task path, only the schedules of that task's file come back, here in the
            // order they were added.
            Assert.Equal(new[] { "idle", "logon" }, ScheduleRetrievalMethods.GetScheduleNamesList(TaskPath(@"My Tasks\b.atmx")));
        }

        [Fact]
        public void GetScheduleType_NamesEachKindOfSchedule()
        {
            Start(Routines.ApplicationSourceType.Service);
            AddAll();

            Assert.Equal(CommonStrings.AutoIt_Schedule_Daily, ScheduleRetrievalMethods.GetScheduleType("daily"));
            Assert.Equal(CommonStrings.AutoIt_Schedule_Weekly, ScheduleRetrievalMethods.GetScheduleType("weekly"));
            Assert.Equal(CommonStrings.AutoIt_Schedule_InactiveComputer, ScheduleRetrievalMethods.GetScheduleType("idle"));
            Assert.Equal(CommonStrings.AutoIt_Schedule_OnUserLogon, ScheduleRetrievalMethods.GetScheduleType("logon"));
            Assert.Equal(CommonStrings.AutoIt_Schedule_OnSystemBoot, ScheduleRetrievalMethods.GetScheduleType("startup"));
            // An unknown name gives an empty string rather than an error.
            Assert.Equal("", ScheduleRetrievalMethods.GetScheduleType("unknown"));
        }

        [Fact]
        public void GetScheduleData_GivesEveryFieldOfADateTimeSchedule()
        {
            Start(Routines.ApplicationSourceType.Service);
            DateTime start = DateTime.Today.AddDays(1) + new TimeSpan(9, 30, 0);
            // The second argument of Daily becomes DaysInterval, here 3.
            DateTimeScheduleInfo when = Daily(start, 3);
            when.HasEndDate = true;
            when.EndDate = start.AddDays(30).ToString(Routines.SchDateFormat, System.Globalization.CultureInfo.InvariantCulture);
            when.IsRepeatOn = true;
            when.RepeatInterval = 30;
            when.RepeatDuration = 120;
            ReadWriteTaskSchedules.AddUpdateSchedule(TaskPath(@"My Tasks\a.atmx"), DateTimeSchedule("daily", @"My Tasks\a.atmx", when));
            // Dates in the data strings are month-first.
            string startDate = start.ToString("MM/dd/yyyy"), endDate = start.AddDays(30).ToString("MM/dd/yyyy");

            // The ten fields are next run, status, start, a sentence describing the schedule,
            // target, task path, has-end flag, end date, repeat duration and repeat interval. The
            // 120-minute duration reads as 2 hour(s) in the sentence.
            Assert.Equal(new[]
            {
                Stamp(start), "Waiting", startDate + " 00:00:00 09:30",
                "repeat every 30 minutes starting from 09:30:00 AM for 2 hour(s), schedule will run every 3 days on " + startDate + ", ended on " + endDate,
                "runner.exe", TaskPath(@"My Tasks\a.atmx"), "True", endDate, "120", "30",
            }, ScheduleRetrievalMethods.GetScheduleData("daily").Split(new[] { "||" }, StringSplitOptions.None));
            // Start date, days interval, hour and minute of the start.
            Assert.Equal(startDate + " 00:00:00||3||9||30", ScheduleRetrievalMethods.GetIndividualScheduleData("daily"));

            DateTimeScheduleInfo once = Daily(start);
            once.Type = ScheduleInfo.DateTimeSchType.OneTimeOnly;
            ReadWriteTaskSchedules.AddUpdateSchedule(TaskPath(@"My Tasks.atmx"), DateTimeSchedule("once", @"My Tasks.atmx", once));
            // Field 3 holds the describing sentence, worded differently for a one-time schedule.
            Assert.Equal("Schedule will be used on 09:30:00 AM on " + startDate, ScheduleRetrievalMethods.GetScheduleData("once").Split(new[] { "||" }, StringSplitOptions.None)[3]);
        }

        [Fact]
        public void GetScheduleData_GivesTheFixedFieldsOfASystemSchedule()
        {
            Start(Routines.ApplicationSourceType.Service);
            ReadWriteTaskSchedules.AddUpdateSchedule(TaskPath(@"My Tasks\b.atmx"), SystemSchedule("idle", @"My Tasks\b.atmx", ScheduleInfo.SystemSchType.Idle));

            // An idle schedule has no next run, no end date and zero repeat values; its start
            // shows today's date.
            Assert.Equal(new[]
            {
                "01/01/0001 00:00:00", "Waiting", DateTime.Today.ToString("MM/dd/yyyy") + " 00:00:00", "Idle Computer",
                "runner.exe", TaskPath(@"My Tasks\b.atmx"), "False", "01/01/0001", "0", "0",
            }, ScheduleRetrievalMethods.GetScheduleData("idle").Split(new[] { "||" }, StringSplitOptions.None));
            Assert.Equal("01/01/0001 00:00:00||10", ScheduleRetrievalMethods.GetIndividualScheduleData("idle"));
        }
    }
}
