/*
 * Sets up the scheduler library as a client, adds a daily and a weekly schedule, prints every
 * schedule with its type and data, then deletes one and prints the names again. InitializeLibrary
 * has to run first, because it sets the schedules folder and the state that the later calls read.
 * The helper Add wraps each calendar rule in a ScheduleInfo before it is saved. The folder watcher
 * is stopped last, once no more schedule calls follow.
 */
using System;
using System.Globalization;
using Automation.SchedulerLibrary;
using TaskStructure;

/// <summary>
/// Keeps a daily and a weekly schedule for two tasks in the shared schedules folder (under the
/// all-users folder that PUBLIC names), lists them with their data, then deletes one.
/// </summary>
class Program
{
    static void Main()
    {
        string product = Routines.BaseProductName;
        // The returned text holds any start-up errors and is empty when the start succeeds, so it
        // is printed after the folder path.
        string errors = Routines.InitializeLibrary(product, Routines.ApplicationSourceType.Client);
        Console.WriteLine("Schedules folder: " + Routines.GetAutomationSchedulesDirectoryPath() + " " + errors);
        Routines.DeployedTaskDescription = "Deployed task";
        Routines.ScheduledTaskDescription = "Scheduled task";

        // The schedule file's place below the schedules folder follows the part of this path after
        // the product's Users folder.
        string myTasks = @"C:\Users\Public\Documents\" + product + @"\Users\" + product + @"\My Tasks\";
        // Tomorrow at 09:00, written with the library's own format and the invariant culture,
        // because DateTimeScheduleInfo keeps its dates as text.
        string start = DateTime.Today.AddDays(1).AddHours(9).ToString(Routines.SchDateTimeFormat, CultureInfo.InvariantCulture);
        // DateTime.MaxValue's date means the schedule has no end. HasEndDate keeps its default of
        // false.
        string noEnd = DateTime.MaxValue.ToString(Routines.SchDateFormat, CultureInfo.InvariantCulture);
        Add(myTasks + "Report.atmx", "Morning report", new DateTimeScheduleInfo { Type = ScheduleInfo.DateTimeSchType.Daily, StartDateTime = start, EndDate = noEnd, DaysInterval = 1 });
        // The day names are parsed without regard to case. A WeeksInterval of 1 runs every week,
        // the same as 0.
        Add(myTasks + "Backup.atmx", "Weekly backup", new DateTimeScheduleInfo { Type = ScheduleInfo.DateTimeSchType.Weekly, StartDateTime = start, EndDate = noEnd, WeekDays = "Monday, Friday", WeeksInterval = 1 });

        Console.WriteLine("Schedules: " + string.Join(", ", ScheduleRetrievalMethods.GetScheduleNamesList()));
        foreach (string name in ScheduleRetrievalMethods.GetScheduleNamesList())
        {
            // GetScheduleType gives a display text such as "Weekly" rather than the enum name.
            Console.WriteLine(name + " (" + ScheduleRetrievalMethods.GetScheduleType(name) + "): " + ScheduleRetrievalMethods.GetScheduleData(name));
        }

        // Schedules are deleted by their Name, not by their task path.
        ReadWriteTaskSchedules.DeleteScheduleByName("Weekly backup");
        Console.WriteLine("After the delete: " + string.Join(", ", ScheduleRetrievalMethods.GetScheduleNamesList()));
        RefreshScheduleAlgorithm.StopScheduleDirectoryWatcher();
    }

    /// <summary>
    /// The task path goes into Argument, the field that holds what the schedule runs.
    /// AddUpdateSchedule returns an empty status on success, and any other status is printed after
    /// the name.
    /// </summary>
    static void Add(string taskPath, string name, DateTimeScheduleInfo when)
    {
        ScheduleInfo schedule = new ScheduleInfo { Name = name, Description = Routines.ScheduledTaskDescription, Type = ScheduleInfo.SchType.DateTime, Argument = taskPath, TargetPath = "TaskRunner.exe", DateTimeScheduleInfo = when };
        string status = ReadWriteTaskSchedules.AddUpdateSchedule(taskPath, schedule);
        Console.WriteLine("Added " + name + (status == "" ? "" : ": " + status));
    }
}
