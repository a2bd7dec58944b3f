/*
 * Checks how ReadWriteTaskSchedules writes schedule XML files and keeps
 * Routines.TaskSchedulesDictionary in step with them. Each test starts the library through
 * LibraryTest.Start and adds schedules with AddUpdateSchedule. It then reads the file back with
 * DeserializeTaskSchedulesFromXML and compares it with lookups through ScheduleRetrievalMethods,
 * so both copies are checked. The write methods return "" on success and a message otherwise.
 * Paths listed in the static FilesBeingSerialized and FilesBeingDeserialized sets count as busy on
 * another thread, and writes to them are refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Automation.SchedulerLibrary;
using TaskStructure;
using Xunit;

namespace SchedulerLibrary.Tests
{
    public class ScheduleStoreTests : LibraryTest
    {
        private static TaskSchedules Stored(string scheduleFile)
        {
            // Reads the file from disk, independently of the in-memory dictionary.
            return ReadWriteTaskSchedules.DeserializeTaskSchedulesFromXML(scheduleFile);
        }

        private static ScheduleInfo FirstStored(string scheduleFile)
        {
            // _schedules is not typed by element, so the first entry is cast to ScheduleInfo.
            return (ScheduleInfo)Stored(scheduleFile)._schedules[0];
        }

        private static ScheduleInfo Add(string name, string relativePath)
        {
            ScheduleInfo schedule = DateTimeSchedule(name, relativePath, Daily(DateTime.Today));
            Assert.Equal("", ReadWriteTaskSchedules.AddUpdateSchedule(schedule.Argument, schedule));
            return schedule;
        }

        [Fact]
        public void AddUpdateSchedule_WritesANewScheduleThenUpdatesItByName()
        {
            Start(Routines.ApplicationSourceType.Service);
            string scheduleFile = ScheduleFile(User, @"My Tasks\a.atmx");

            ScheduleInfo schedule = Add("daily", @"My Tasks\a.atmx");
            // The stored copy carries status Waiting and source Client.
            Assert.Equal("Waiting", FirstStored(scheduleFile).Status);
            Assert.Equal(ScheduleInfo.SchSource.Client, FirstStored(scheduleFile).Source);
            // FindTaskScheduleKey maps a schedule file path to its dictionary key.
            Assert.Equal(scheduleFile, Routines.TaskSchedulesDictionary[RefreshScheduleAlgorithm.FindTaskScheduleKey(scheduleFile)].GetScheduleXMLFilePath());

            // A second schedule with the same name replaces the first: the file keeps one entry
            // carrying the new target.
            schedule = DateTimeSchedule("daily", @"My Tasks\a.atmx", Daily(DateTime.Today));
            schedule.TargetPath = "other.exe";
            Assert.Equal("", ReadWriteTaskSchedules.AddUpdateSchedule(schedule.Argument, schedule));

            Assert.Single(Stored(scheduleFile)._schedules);
            Assert.Equal("other.exe", FirstStored(scheduleFile).TargetPath);
            Assert.Equal("other.exe", ScheduleRetrievalMethods.GetScheduleByName("daily").Schedule.TargetPath);
        }

        [Fact]
        public void AddUpdateSchedule_StoresADeployedTaskForAllUsers()
        {
            Start(Routines.ApplicationSourceType.Service);
            ScheduleInfo schedule = DateTimeSchedule("deployed", @"My Tasks\d.atmx", Daily(DateTime.Today));
            // Upper case still marks the task as deployed.
            schedule.Description = Routines.DeployedTaskDescription.ToUpper();

            Assert.Equal("", ReadWriteTaskSchedules.AddUpdateSchedule(schedule.Argument, schedule));

            // A deployed task is written to the "allusers" schedule file with source ControlRoom,
            // and none is written under the current user.
            Assert.Equal(ScheduleInfo.SchSource.ControlRoom, FirstStored(ScheduleFile("allusers", @"My Tasks\d.atmx")).Source);
            Assert.False(File.Exists(ScheduleFile(User, @"My Tasks\d.atmx")));
        }

        [Fact]
        public void AddUpdateSchedule_RefusesAScheduleWithoutAName()
        {
            Start(Routines.ApplicationSourceType.Service);

            // Null and a schedule with no name give the same message, and neither adds a
            // dictionary entry.
            Assert.Equal("ScheduleInfo Cannot be null to Add the Schedule.", ReadWriteTaskSchedules.AddUpdateSchedule(TaskPath("t.atmx"), null));
            Assert.Equal("ScheduleInfo Cannot be null to Add the Schedule.", ReadWriteTaskSchedules.AddUpdateSchedule(TaskPath("t.atmx"), new ScheduleInfo()));
            Assert.Empty(Routines.TaskSchedulesDictionary);
        }

        [Fact]
        public void UpdateSchedule_LastRunTimeAndStatus_ChangeTheFileAndTheDictionary()
        {
            Start(Routines.ApplicationSourceType.Service);
            string scheduleFile = ScheduleFile(User, @"My Tasks\a.atmx");
            Add("daily", @"My Tasks\a.atmx");
            int key = ScheduleRetrievalMethods.GetScheduleByName("daily").TaskScheduleKey;

            ScheduleInfo changed = DateTimeSchedule("daily", @"My Tasks\a.atmx", Daily(DateTime.Today, 4));
            // UpdateSchedule replaces the schedule with this name in the entry under key, in both
            // the file and the dictionary.
            Assert.Equal("", ReadWriteTaskSchedules.UpdateSchedule(new ScheduleInfoWithKey(key, changed)));
            Assert.Equal(4, FirstStored(scheduleFile).DateTimeScheduleInfo.DaysInterval);
            Assert.Equal(4, ScheduleRetrievalMethods.GetScheduleByName("daily").Schedule.DateTimeScheduleInfo.DaysInterval);

            // The list also names "gone", which the file does not hold; "daily" still gets the run
            // time.
            ReadWriteTaskSchedules.UpdateLastRunTimeInTaskSchedules(new List<ScheduleData> { new ScheduleData(key, "gone", scheduleFile), new ScheduleData(key, "daily", scheduleFile) }, "12/14/2026 10:00:00");
            Assert.Equal("12/14/2026 10:00:00", FirstStored(scheduleFile).LastRunTime);
            Assert.Equal("12/14/2026 10:00:00", ScheduleRetrievalMethods.GetScheduleByName("daily").Schedule.LastRunTime);

            Assert.Equal("", ReadWriteTaskSchedules.UpdateScheduleStatusText(ScheduleRetrievalMethods.GetScheduleByName("daily"), "Running"));
            Assert.Equal("Running", FirstStored(scheduleFile).Status);
            Assert.Equal("Running", ScheduleRetrievalMethods.GetScheduleByName("daily").Schedule.Status);
        }

        [Fact]
        public void AFileBusyOnAnotherThread_FailsTheWritesAndKeepsThatThreadsMark()
        {
            Start(Routines.ApplicationSourceType.Service);
            string scheduleFile = ScheduleFile(User, @"My Tasks\a.atmx");
            Add("one", @"My Tasks\a.atmx");
            Add("two", @"My Tasks\a.atmx");
            ScheduleInfoWithKey two = ScheduleRetrievalMethods.GetScheduleByName("two");

            // Marking the file as being written elsewhere makes each of the following writes
            // return a message instead of "".
            ReadWriteTaskSchedules.FilesBeingSerialized.Add(scheduleFile);
            try
            {
                Assert.NotEqual("", ReadWriteTaskSchedules.UpdateSchedule(two));
                Assert.NotEqual("", ReadWriteTaskSchedules.DeleteScheduleByName("one"));
                Assert.NotEqual("", ReadWriteTaskSchedules.DeleteScheduleByTask(scheduleFile));
                // The refused writes leave the other thread's mark in place.
                Assert.Contains(scheduleFile, ReadWriteTaskSchedules.FilesBeingSerialized);
            }
            finally
            {
                // The sets are static, so the mark is removed here to keep it from reaching other
                // tests.
                ReadWriteTaskSchedules.FilesBeingSerialized.Remove(scheduleFile);
            }

            // A file being read elsewhere also blocks a status update.
            ReadWriteTaskSchedules.FilesBeingDeserialized.Add(scheduleFile);
            try
            {
                Assert.NotEqual("", ReadWriteTaskSchedules.UpdateScheduleStatusText(two, "Running"));
                Assert.Contains(scheduleFile, ReadWriteTaskSchedules.FilesBeingDeserialized);
            }
            finally
            {
                ReadWriteTaskSchedules.FilesBeingDeserialized.Remove(scheduleFile);
            }
        }

        [Fact]
        public void OnlyTheCoreInstance_WritesRunTimes()
        {
            // The product is set to BaseProductTestingAnywhere, so the schedule file and task path
            // use that name in place of Product.
            Start(Routines.ApplicationSourceType.Service, Routines.BaseProductTestingAnywhere);
            string scheduleFile = ScheduleFile(User, @"My Tasks\a.atmx").Replace(Product, Routines.BaseProductTestingAnywhere);
            ScheduleInfo schedule = DateTimeSchedule("daily", @"My Tasks\a.atmx", Daily(DateTime.Today));
            schedule.Argument = schedule.Argument.Replace(Product, Routines.BaseProductTestingAnywhere);
            Assert.Equal("", ReadWriteTaskSchedules.AddUpdateSchedule(schedule.Argument, schedule));

            // Under this product the call leaves LastRunTime unset in the file.
            ReadWriteTaskSchedules.UpdateLastRunTimeInTaskSchedules(new List<ScheduleData> { new ScheduleData(0, "daily", scheduleFile) }, "12/14/2026 10:00:00");

            Assert.Null(FirstStored(scheduleFile).LastRunTime);
        }

        [Fact]
        public void DeleteScheduleByName_RewritesTheFileAndDeletesItWithTheLastSchedule()
        {
            Start(Routines.ApplicationSourceType.Service);
            string scheduleFile = ScheduleFile(User, @"My Tasks\a.atmx");
            Add("one", @"My Tasks\a.atmx");
            Add("two", @"My Tasks\a.atmx");

            // Deleting one of two schedules rewrites the file with the other.
            Assert.Equal("", ReadWriteTaskSchedules.DeleteScheduleByName("one"));
            Assert.Equal("two", FirstStored(scheduleFile).Name);
            Assert.Single(Stored(scheduleFile)._schedules);

            // Deleting the last schedule removes the file and the dictionary entry.
            Assert.Equal("", ReadWriteTaskSchedules.DeleteScheduleByName("two"));
            Assert.False(File.Exists(scheduleFile));
            Assert.Null(ScheduleRetrievalMethods.GetScheduleByName("two").Schedule);
        }

        [Fact]
        public void DeleteScheduleByTask_DeletesTheTasksScheduleFile()
        {
            Start(Routines.ApplicationSourceType.Service);
            Add("one", @"My Tasks\a.atmx");
            Add("other", @"My Tasks\b.atmx");

            // Given a task path, only that task's schedule file is deleted; the other task's file
            // stays.
            Assert.Equal("", ReadWriteTaskSchedules.DeleteScheduleByTask(TaskPath(@"My Tasks\a.atmx")));

            Assert.False(File.Exists(ScheduleFile(User, @"My Tasks\a.atmx")));
            Assert.True(File.Exists(ScheduleFile(User, @"My Tasks\b.atmx")));
        }

        [Fact]
        public void ClientMode_KeepsABackupThatGoesWithTheFile()
        {
            Start(Routines.ApplicationSourceType.Client);
            string scheduleFile = ScheduleFile(User, @"My Tasks\a.atmx");

            Add("daily", @"My Tasks\a.atmx");
            // In client mode each write also leaves a .bak copy with the same content, and
            // deleting the schedule removes both files.
            Assert.Equal(File.ReadAllText(scheduleFile), File.ReadAllText(scheduleFile + ".bak"));

            Assert.Equal("", ReadWriteTaskSchedules.DeleteScheduleByName("daily"));
            Assert.False(File.Exists(scheduleFile));
            Assert.False(File.Exists(scheduleFile + ".bak"));
        }

        [Fact]
        public void UpdateSchedulesWithNewTaskPath_MovesTheSchedulesOfAMovedTask()
        {
            Start(Routines.ApplicationSourceType.Service);
            Add("moving", @"My Tasks\Old\t.atmx");

            // Paths here are relative to the task folder. The old schedule file is removed, the
            // schedule is written under the new path with its Argument changed, and the dictionary
            // keeps one entry rather than gaining another.
            ReadWriteTaskSchedules.UpdateSchedulesWithNewTaskPath(@"My Tasks\Old\t.atmx", @"My Tasks\New\t.atmx");

            Assert.False(File.Exists(ScheduleFile(User, @"My Tasks\Old\t.atmx")));
            Assert.Equal(TaskPath(@"My Tasks\New\t.atmx"), FirstStored(ScheduleFile(User, @"My Tasks\New\t.atmx")).Argument);
            Assert.Equal(TaskPath(@"My Tasks\New\t.atmx"), ScheduleRetrievalMethods.GetScheduleByName("moving").Schedule.Argument);
            Assert.Single(Routines.TaskSchedulesDictionary);

            string busyFile = ScheduleFile(User, @"My Tasks\Newer\t.atmx");
            // With the destination file marked busy, the move is refused and the schedule file
            // stays at its last place.
            ReadWriteTaskSchedules.FilesBeingSerialized.Add(busyFile);
            try
            {
                ReadWriteTaskSchedules.UpdateSchedulesWithNewTaskPath(@"My Tasks\New\t.atmx", @"My Tasks\Newer\t.atmx");
            }
            finally
            {
                ReadWriteTaskSchedules.FilesBeingSerialized.Remove(busyFile);
            }
            Assert.True(File.Exists(ScheduleFile(User, @"My Tasks\New\t.atmx")));
        }
    }
}
