using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Automation.SchedulerLibrary;
using TaskStructure;
using Xunit;

namespace SchedulerLibrary.Tests
{
    public class WatcherTests : LibraryTest
    {
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!condition() && waited.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// Writes the file as another process on Windows would, holding it unshared until it is
        /// complete, then leaves the watcher time to handle the events that follow.
        /// </summary>
        private static void WriteAsAnotherProcess(string path, params string[] names)
        {
            TaskSchedules schedules = new TaskSchedules();
            foreach (string name in names)
                schedules.AddSchedule(DateTimeSchedule(name, @"My Tasks\w.atmx", Daily(DateTime.Today)));
            using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                new XmlSerializer(typeof(TaskSchedules)).Serialize(file, schedules);
        }

        private static void Settle(Func<bool> condition)
        {
            WaitFor(condition);
            Thread.Sleep(500);
            Assert.True(condition());
        }

        [Fact]
        public void Watcher_FollowsFilesThatAnotherProcessCreatesChangesAndDeletes()
        {
            Start(Routines.ApplicationSourceType.Service);
            string scheduleFile = ScheduleFile(User, @"My Tasks\w.atmx");

            WriteAsAnotherProcess(scheduleFile, "first");
            Settle(() => RefreshScheduleAlgorithm.FindTaskScheduleKey(scheduleFile) >= 0);

            WriteAsAnotherProcess(scheduleFile, "first", "second");
            Settle(() => Routines.TaskSchedulesDictionary[RefreshScheduleAlgorithm.FindTaskScheduleKey(scheduleFile)]._schedules.Count == 2);

            File.Delete(scheduleFile);
            Settle(() => RefreshScheduleAlgorithm.FindTaskScheduleKey(scheduleFile) == -1);
            Assert.Empty(Routines.TaskSchedulesDictionary);
            Assert.Equal("", RefreshScheduleAlgorithm.StopScheduleDirectoryWatcher());
        }
    }
}
