/*
 * Checks the directory watcher that keeps Routines.TaskSchedulesDictionary in step with schedule
 * files that another process creates, rewrites and deletes. It also checks that lookups keep
 * giving the same answers while entries are replaced from another thread. WriteAsAnotherProcess
 * writes files with XmlSerializer, bypassing the library. WaitFor polls a condition for up to ten
 * seconds, and Settle checks again half a second later so that a late file event which undoes the
 * state fails the test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
            // Polls every 50 ms for up to ten seconds; the final assertion fails the test on
            // timeout.
            while (!condition() && waited.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// A new file arrives whole, as a copy from elsewhere does. An existing file is rewritten in
        /// place and unshared, as a writer on Windows holds it, so the watcher's reads wait for it.
        /// </summary>
        private void WriteAsAnotherProcess(string relativePath, params string[] names)
        {
            TaskSchedules schedules = new TaskSchedules();
            foreach (string name in names)
                schedules.AddSchedule(DateTimeSchedule(name, relativePath, Daily(DateTime.Today)));
            MemoryStream content = new MemoryStream();
            // Serializing to memory first lets the file be written in one step.
            new XmlSerializer(typeof(TaskSchedules)).Serialize(content, schedules);

            string scheduleFile = ScheduleFile(User, relativePath);
            if (!File.Exists(scheduleFile))
            {
                // Writing elsewhere and then moving makes the file appear complete, so the watcher
                // never reads half of it.
                string elsewhere = Path.Combine(PublicFolder, Guid.NewGuid().ToString("N"));
                File.WriteAllBytes(elsewhere, content.ToArray());
                File.Move(elsewhere, scheduleFile);
                return;
            }
            // FileShare.None shuts out the watcher's reads until the stream is closed.
            using (FileStream file = new FileStream(scheduleFile, FileMode.Open, FileAccess.Write, FileShare.None))
            {
                content.WriteTo(file);
                // SetLength cuts off old bytes when the new content is shorter.
                file.SetLength(content.Length);
            }
        }

        private static void Settle(Func<bool> condition)
        {
            WaitFor(condition);
            // The extra wait catches events that arrive after the condition first holds.
            Thread.Sleep(500);
            Assert.True(condition());
        }

        [Fact]
        public void Watcher_FollowsFilesThatAnotherProcessCreatesChangesAndDeletes()
        {
            // keepWatcher keeps the watcher running for this test.
            Start(Routines.ApplicationSourceType.Service, keepWatcher: true);
            string scheduleFile = ScheduleFile(User, @"My Tasks\w.atmx");

            WriteAsAnotherProcess(@"My Tasks\w.atmx", "first");
            Settle(() => RefreshScheduleAlgorithm.FindTaskScheduleKey(scheduleFile) >= 0);
            int key = RefreshScheduleAlgorithm.FindTaskScheduleKey(scheduleFile);
            TaskSchedules loaded = Routines.TaskSchedulesDictionary[key];
            Thread.Sleep(500);
            // The entry must be the same object half a second later, so the creation events do not
            // reload it again.
            Assert.Same(loaded, Routines.TaskSchedulesDictionary[key]);

            WriteAsAnotherProcess(@"My Tasks\w.atmx", "first", "second");
            // The ?. operator makes the condition false rather than throwing while the entry is
            // null.
            Settle(() => Routines.TaskSchedulesDictionary[key]?._schedules.Count == 2);

            File.Delete(scheduleFile);
            // -1 is what FindTaskScheduleKey returns for a file with no entry.
            Settle(() => RefreshScheduleAlgorithm.FindTaskScheduleKey(scheduleFile) == -1);
            Assert.Empty(Routines.TaskSchedulesDictionary);
            Assert.Equal("", RefreshScheduleAlgorithm.StopScheduleDirectoryWatcher());
        }

        /// <summary>
        /// The watcher's handlers replace dictionary entries on their own threads
        /// (UpdateInGlobalDictionaryUsingLock), here as fast as a thread can.
        /// </summary>
        [Fact]
        public void Lookups_AnswerWhileTheWatcherRefreshesEntries()
        {
            // The forty files exist before Start, so they are loaded at startup rather than by the
            // watcher.
            Directory.CreateDirectory(SchedulesFolder);
            for (int i = 0; i < 40; i++)
                WriteAsAnotherProcess(@"My Tasks\w" + i + ".atmx", "s" + i);
            Start(Routines.ApplicationSourceType.Service);
            string lastFile = ScheduleFile(User, @"My Tasks\w39.atmx");
            int lastKey = RefreshScheduleAlgorithm.FindTaskScheduleKey(lastFile);

            Thread refresher = new Thread(() =>
            {
                Stopwatch running = Stopwatch.StartNew();
                // For one second, every entry is replaced with itself as fast as the loop runs.
                while (running.Elapsed < TimeSpan.FromSeconds(1))
                    foreach (int key in Routines.TaskSchedulesDictionary.Keys.ToArray())
                        ReadWriteTaskSchedules.UpdateInGlobalDictionaryUsingLock(key, Routines.TaskSchedulesDictionary[key]);
            });
            refresher.Start();
            while (refresher.IsAlive)
            {
                // Each lookup must see all forty schedules, the one name of w39 and an unchanged
                // key while the replacements run.
                Assert.Equal(40, ScheduleRetrievalMethods.GetSchedulesOfType(ScheduleInfo.SchType.DateTime).Count);
                Assert.Equal(new[] { "s39" }, ScheduleRetrievalMethods.GetScheduleNamesList(TaskPath(@"My Tasks\w39.atmx")));
                Assert.Equal(lastKey, RefreshScheduleAlgorithm.FindTaskScheduleKey(lastFile));
            }
        }
    }
}
