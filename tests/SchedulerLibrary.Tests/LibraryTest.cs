using System;
using System.Globalization;
using System.IO;
using Automation.SchedulerLibrary;
using TaskStructure;
using Xunit;

namespace SchedulerLibrary.Tests
{
    /// <summary>
    /// The library keeps its state in statics, so every test that touches it runs in this one
    /// collection, one at a time.
    /// </summary>
    [CollectionDefinition("Library", DisableParallelization = true)]
    public class LibraryCollection
    {
    }

    /// <summary>
    /// Gives each test its own all-users folder (PUBLIC) and stops the folder watcher after it.
    /// </summary>
    [Collection("Library")]
    public abstract class LibraryTest : IDisposable
    {
        protected const string Product = Routines.BaseProductAutomationAnywhere;
        protected readonly string PublicFolder = Path.Combine(Path.GetTempPath(), "SchedulerLibraryTests", Guid.NewGuid().ToString("N"));
        protected static readonly string User = Environment.UserName.ToLower();

        protected LibraryTest()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Environment.SetEnvironmentVariable("PUBLIC", PublicFolder);
            RefreshScheduleAlgorithm.StopScheduleDirectoryWatcher();
            Routines.TaskSchedulesDictionary = null;
            Routines.DeployedTaskDescription = "Deployed task";
            Routines.ScheduledTaskDescription = "Scheduled task";
        }

        protected static string SchedulesFolder => Routines.GetAutomationSchedulesDirectoryPath();

        /// <summary>
        /// Starts the library as its callers do. The folder watcher re-reads changed files on its
        /// own threads, and a read that comes after a delete creates the file again (empty), so
        /// only the tests that follow the watcher keep it running.
        /// </summary>
        protected static void Start(Routines.ApplicationSourceType source, string product = Product, bool keepWatcher = false)
        {
            Assert.Equal("", Routines.InitializeLibrary(product, source));
            if (!keepWatcher)
                RefreshScheduleAlgorithm.StopScheduleDirectoryWatcher();
        }

        /// <summary>
        /// A Windows-style task path below the product's users folder.
        /// </summary>
        protected static string TaskPath(string relativePath)
        {
            return @"C:\Users\Public\Documents\" + Product + @"\Users\" + Product + @"\" + relativePath;
        }

        /// <summary>
        /// The schedule file that a task path of the given user maps to.
        /// </summary>
        protected static string ScheduleFile(string user, string relativePath)
        {
            return Path.Combine(SchedulesFolder, user + @"\" + Product + @"\" + relativePath + ".xml");
        }

        protected static ScheduleInfo DateTimeSchedule(string name, string relativePath, DateTimeScheduleInfo when)
        {
            return new ScheduleInfo { Name = name, Description = "Scheduled task", Type = ScheduleInfo.SchType.DateTime, Argument = TaskPath(relativePath), TargetPath = "runner.exe", DateTimeScheduleInfo = when };
        }

        protected static ScheduleInfo SystemSchedule(string name, string relativePath, ScheduleInfo.SystemSchType type)
        {
            return new ScheduleInfo { Name = name, Description = "Scheduled task", Type = ScheduleInfo.SchType.System, Argument = TaskPath(relativePath), TargetPath = "runner.exe", SystemScheduleInfo = new SystemScheduleInfo { Type = type, IdleMinutes = 10 } };
        }

        protected static DateTimeScheduleInfo Daily(DateTime start, int daysInterval = 1)
        {
            return new DateTimeScheduleInfo { Type = ScheduleInfo.DateTimeSchType.Daily, StartDateTime = Stamp(start), EndDate = DateTime.MaxValue.ToString(Routines.SchDateFormat, CultureInfo.InvariantCulture), DaysInterval = daysInterval };
        }

        internal static string Stamp(DateTime time)
        {
            return time.ToString(Routines.SchDateTimeFormat, CultureInfo.InvariantCulture);
        }

        public virtual void Dispose()
        {
            RefreshScheduleAlgorithm.StopScheduleDirectoryWatcher();
            Logger.LogFilePath = string.Empty;
            try
            {
                Directory.Delete(PublicFolder, true);
            }
            catch (IOException)
            {
                // Absent, or a watcher handler still at work in it.
            }
        }
    }
}
