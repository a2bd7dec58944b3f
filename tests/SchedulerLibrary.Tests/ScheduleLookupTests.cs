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

            Assert.Equal("", ReadWriteTaskSchedules.AddUpdateSchedule(TaskPath(@"My Tasks\mine.atmx"), DateTimeSchedule("mine", @"My Tasks\mine.atmx", Daily(DateTime.Today))));
            Assert.Equal("", ReadWriteTaskSchedules.AddUpdateSchedule(TaskPath(@"My Tasks\theirs.atmx"), DateTimeSchedule("theirs", @"My Tasks\theirs.atmx", Daily(DateTime.Today)), "someoneelse"));

            Assert.True(File.Exists(ScheduleFile("someoneelse", @"My Tasks\theirs.atmx")));
            Assert.Equal("mine", ScheduleRetrievalMethods.GetScheduleByName("mine").Schedule.Name);
            Assert.Null(ScheduleRetrievalMethods.GetScheduleByName("theirs").Schedule);
            Assert.Equal(new[] { "mine" }, ScheduleRetrievalMethods.GetScheduleNamesList());
        }
    }
}
