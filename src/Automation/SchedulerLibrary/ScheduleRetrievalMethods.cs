using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using TaskStructure;
using ScheduleDescriptions;

namespace Automation.SchedulerLibrary
{
    /// <summary>
    /// This class holds all the methods bout retrieving schedules data.
    /// </summary>
    public class ScheduleRetrievalMethods
    {
        /// <summary>
        /// This method gets all the schedules from the disk system
        /// </summary>
        /// <returns></returns>
        public static string GetAllSchedulesInList()
        {
            // On success the return value stays empty. It only holds the exception message when
            // loading failed, so callers can test it with string.IsNullOrEmpty.
            string strResult = string.Empty;

            try
            {
                //Get all the XML schedule files paths first
                string[] schedulesArray = Directory.GetFiles(Routines.GetAutomationSchedulesDirectoryPath(), "*.xml", SearchOption.AllDirectories);

                // When no XML files exist, the dictionary is emptied, so schedules whose files
                // were deleted are no longer reported.
                if (schedulesArray.Length > 0)
                {
                    int index = 0;

                    // The index is incremented inside Select, so keys run 0, 1, 2 and so on in the
                    // order of files that pass the user and product filter. ToDictionary
                    // enumerates the query once, so each file gets exactly one key. Keys are
                    // assigned before null results are removed below.
                    Routines.TaskSchedulesDictionary =
                        schedulesArray.Where(e => Routines.IsTaskScheduleForCurrentUserAndProduct(e))
                        .Select(e => new KeyValuePair<int, TaskSchedules>(index++, ReadWriteTaskSchedules.DeserializeTaskSchedulesFromXML(e)))
                        .ToDictionary(t => t.Key,
                                  t => t.Value);

                    if (Routines.TaskSchedulesDictionary != null)
                    {
                        // This drops files whose deserialization returned null but keeps the
                        // original keys, so keys can have gaps. For example, with files a, b and c
                        // where b fails to load, the keys are 0 and 2. Callers must treat keys as
                        // identifiers, not positions.
                        Routines.TaskSchedulesDictionary = Routines.TaskSchedulesDictionary.Where(tsch => tsch.Value != null)
                                    .ToDictionary(tsch => tsch.Key,
                                        tsch => tsch.Value);

                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetAllSchedulesInList");
                    }
                }
                else
                    Routines.TaskSchedulesDictionary = new Dictionary<int, TaskSchedules>();
            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
                // The message is returned to the caller and also written to the log. Whatever the
                // dictionary held before the failure is kept if it is not empty.
                strResult = ex.Message;
            }

            //Check if the result is still null or empty
            if (Routines.TaskSchedulesDictionary == null || Routines.TaskSchedulesDictionary.Count == 0)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, strResult);
                // After this method the dictionary is never null. Callers can therefore rely on
                // Count after calling it, and an empty result means no schedules for this user and
                // product.
                Routines.TaskSchedulesDictionary = new Dictionary<int, TaskSchedules>();
            }

            return strResult;
        }

        /// <summary>
        /// This method will return the schedules that match the type specified
        /// </summary>
        /// <param name="schType"></param>
        /// <returns></returns>
        public static List<ScheduleInfoWithKey> GetSchedulesOfType(ScheduleInfo.SchType schType)
        {
            List<ScheduleInfoWithKey> schedulesList = new List<ScheduleInfoWithKey>();

            try
            {
                Func<ScheduleInfo, bool> tSchFilter = null;

                TaskSchedules taskSchedule = null;

                // Schedules are loaded from disk only when nothing has been loaded yet. Otherwise
                // the cached dictionary is used as is, so changes on disk are not seen here.
                if (Routines.TaskSchedulesDictionary == null)
                {
                    GetAllSchedulesInList();
                }

                //if still there are no schedules, nothing can be done
                if (Routines.TaskSchedulesDictionary.Count == 0)
                    return schedulesList;


                //Now get all schedules
                // The keys are copied to an array because the folder watcher changes the
                // dictionary on its own threads, and a live key enumeration cannot be iterated
                // while it changes.
                foreach (var key in Routines.TaskSchedulesDictionary.Keys.ToArray())
                {
                    try
                    {
                        // The check skips keys removed since the copy was taken, and the null
                        // check skips entries that have no usable value.
                        if (!Routines.TaskSchedulesDictionary.ContainsKey(key))
                        {
                            continue;
                        }

                        taskSchedule = Routines.TaskSchedulesDictionary[key];

                        if (taskSchedule == null)
                        {
                            continue;
                        }

                        if (taskSchedule._schedules != null && taskSchedule._schedules.Count > 0)
                        {
                            // The lambda captures taskSchedule, which changes on every pass.
                            // ToList below runs the filter at once, so it always uses the current
                            // entry's file path.
                            tSchFilter = schedule => schedule.Type == schType && Routines.IsTaskScheduleForCurrentUserAndProduct(taskSchedule.GetScheduleXMLFilePath());

                            // Each match is paired with the key of the file it came from, so later
                            // updates can find the owning TaskSchedules entry.
                            schedulesList.AddRange(taskSchedule._schedules.ToArray().Cast<ScheduleInfo>().Where(tSchFilter)
                                            .Select(schedule => new ScheduleInfoWithKey(key, schedule))
                                            .ToList());
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in one file is logged and the loop goes on to the next, so one
                        // bad file does not hide the others.
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
                    }
                    //end of for each loop
                }


            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
            }

            return schedulesList;

        }

        /// <summary>
        /// This method will get all the idle schedules that we have in the disk
        /// </summary>
        /// <returns></returns>
        public static List<ScheduleInfoWithKey> GetAllIdleSchedules()
        {
            List<ScheduleInfoWithKey> nextSchedulesList = new List<ScheduleInfoWithKey>();

            try
            {
                List<ScheduleInfoWithKey> schedulesList = GetSchedulesOfType(ScheduleInfo.SchType.System);

                // GetSchedulesOfType already returns only System schedules. This filter keeps the
                // Idle subtype and reads SystemScheduleInfo, which must be present for System
                // schedules.
                nextSchedulesList = schedulesList.Where(e => e.Schedule.Type == ScheduleInfo.SchType.System && e.Schedule.SystemScheduleInfo.Type == ScheduleInfo.SystemSchType.Idle).ToList();

                //Add logging
                int schedulesCount = 0;
                // ToList never returns null, so this guard only matters if the assignment above is
                // changed.
                if (nextSchedulesList != null)
                    schedulesCount = nextSchedulesList.Count;

                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetAllIdleSchedules - " + schedulesCount);

            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
            }

            return nextSchedulesList;
        }

        /// <summary>
        /// This method will get all the logon schedules that we have in the disk
        /// </summary>
        /// <returns></returns>
        public static List<ScheduleInfoWithKey> GetAllLogonSchedules()
        {
            List<ScheduleInfoWithKey> nextSchedulesList = new List<ScheduleInfoWithKey>();

            try
            {
                List<ScheduleInfoWithKey> schedulesList = GetSchedulesOfType(ScheduleInfo.SchType.System);

                // Same as the Idle lookup, but keeps only the Logon subtype.
                nextSchedulesList = schedulesList.Where(e => e.Schedule.Type == ScheduleInfo.SchType.System && e.Schedule.SystemScheduleInfo.Type == ScheduleInfo.SystemSchType.Logon).ToList();

                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetAllLogonSchedules");

            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
            }

            return nextSchedulesList;
        }

        /// <summary>
        /// This method will get all the startup schedules
        /// </summary>
        /// <returns></returns>
        public static List<ScheduleInfoWithKey> GetAllStartupSchedules()
        {
            List<ScheduleInfoWithKey> nextSchedulesList = new List<ScheduleInfoWithKey>();

            try
            {
                List<ScheduleInfoWithKey> schedulesList = GetSchedulesOfType(ScheduleInfo.SchType.System);

                // Same as the Idle lookup, but keeps only the Startup subtype.
                nextSchedulesList = schedulesList.Where(e => e.Schedule.Type == ScheduleInfo.SchType.System && e.Schedule.SystemScheduleInfo.Type == ScheduleInfo.SystemSchType.Startup).ToList();

                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetAllStartupSchedules");
            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
            }

            return nextSchedulesList;
        }

        /// <summary>
        /// This method will get the schedule data by name
        /// </summary>
        /// <param name="scheduleName"></param>
        /// <returns></returns>
        public static ScheduleInfoWithKey GetScheduleByName(string scheduleName)
        {
            // The pair (-1, null) means not found. Callers test Schedule for null rather than the
            // key.
            ScheduleInfoWithKey schInfoWithKey = new ScheduleInfoWithKey(-1, null);

            try
            {
                TaskSchedules taskSchedule = null;

                // Like the other lookups, this loads from disk only when the cache is null.
                if (Routines.TaskSchedulesDictionary == null)
                {
                    GetAllSchedulesInList();
                }

                //if still schedules is null, nothing can be done
                if (Routines.TaskSchedulesDictionary == null)
                    return schInfoWithKey;

                //Now get all schedules
                foreach (var key in Routines.TaskSchedulesDictionary.Keys.ToArray())
                {
                    try
                    {
                        if (!Routines.TaskSchedulesDictionary.ContainsKey(key))
                        {
                            continue;
                        }

                        taskSchedule = Routines.TaskSchedulesDictionary[key];

                        if (taskSchedule == null)
                        {
                            continue;
                        }

                        if (taskSchedule._schedules != null && taskSchedule._schedules.Count > 0)
                        {
                            if (Routines.IsTaskScheduleForCurrentUserAndProduct(taskSchedule.GetScheduleXMLFilePath()))
                            {
                                // Names are compared exactly, case included. The result is
                                // overwritten for each file that belongs to the current user and
                                // product, until a file with a match is found.
                                schInfoWithKey = taskSchedule._schedules.ToArray().Cast<ScheduleInfo>().Where(schedule => schedule.Name == scheduleName)
                                                     .Select(schedule => new ScheduleInfoWithKey(key, schedule)).FirstOrDefault();

                                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetScheduleByName");

                                // The loop stops at the first file that holds the name. If the
                                // same name is in several files, the one with the lowest key is
                                // returned.
                                if (schInfoWithKey.Schedule != null)
                                {
                                    break; //from foreach
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
                    }
                    //end of for each loop
                }
            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
            }

            return schInfoWithKey;
        }

        /// <summary>
        /// This method will get the whole schedule data by the name of the schedule string
        /// </summary>
        /// <returns>
        /// Next RUN DATE + Next RUN TIME + Status(Enabled || Disabled) + TYPE +
        /// this data comes in an CSV string, with schedule type and every data type
        /// Schedule Type - Date Time -
        /// [Date Time Sch Type][Split Type String][Date]-[Split Integer String][Hour]-[Split Integer String][Minute]-[Date Time Sch Public Data]-[Target Path]
        /// Date Time Public Data is: [AgainEvery Minutes]-[End Time]-[Sat]-[Sun]
        /// Schedule Type - System (Idle, Logon, Startup)
        /// [Public Data]-[Target Path]
        /// Public Data is: [Idle Minutes]
        /// </returns>
        public static string GetScheduleData(string scheduleName)
        {
            try
            {
                string returnValue = string.Empty;

                ScheduleInfoWithKey schInfoWithKey = GetScheduleByName(scheduleName);

                ScheduleInfo schInfo = schInfoWithKey.Schedule;

                ScheduleDescriptionBuilder scheduleDescriptionBuilder = new ScheduleDescriptionBuilder();

                // When the name is not found, the method falls through and returns an empty
                // string.
                if (schInfo != null)
                {
                    //For every MAIN SPLIT We will use two || signs as if the user entered space and we use split it then we will not be able to retrieve the right count
                    string splitStr = CommonStrings.MainSplitSTR;

                    NextScheduleTimeLogic objNextSchTimeLogic = new NextScheduleTimeLogic();

                    returnValue = objNextSchTimeLogic.GetNextRunTime(schInfo);
                    //Convert the date time to current computer system format (example date format MM-DD-YYY will be converted to ex: DD-MM-YYY)
                    returnValue = Routines.ConvertDateTimeStringToSystemFormat(returnValue); //from SCH format to system format
                    // The field order is next run time, status, start date and time, description,
                    // target path, argument, has-end-date flag, end date, repeat duration and
                    // repeat interval. The client splits on splitStr by position, so the order
                    // must not change.
                    returnValue = returnValue + splitStr + schInfo.Status;

                    if (schInfo.Type == ScheduleInfo.SchType.DateTime)
                    {
                        DateTime dtSch;
                        // The return value of TryParseExact is ignored. If parsing fails, dtSch
                        // stays DateTime.MinValue, so the time becomes 0 hours 0 minutes and the
                        // date becomes the first day of year 1.
                        DateTime.TryParseExact(schInfo.DateTimeScheduleInfo.StartDateTime, Routines.DateTimeScheduleTimeFormat, Routines.SchCultureInfo, DateTimeStyles.None, out dtSch);

                        // The hour and minute are formatted with CommonStrings.TimeFormat and
                        // appended directly after the date, with no splitStr between them.
                        string strTime = string.Format(CommonStrings.TimeFormat, dtSch.Hour, dtSch.Minute);

                        //Get the string of the date only without minutes
                        DateTime dateOnly = dtSch.Date;
                        // The date is first written in the scheduler's own format and culture,
                        // then converted to the system format. This keeps the conversion input the
                        // same on every machine.
                        string strDate = dateOnly.ToString(Routines.DateFormats[0], Routines.SchCultureInfo);

                        //Process the start date first and convert it to system format
                        returnValue = returnValue + splitStr + Routines.ConvertDateTimeStringToSystemFormat(strDate) + strTime; //convert system format to SCH format

                        //Update the data string for the datetime schedule
                        returnValue = returnValue + splitStr + scheduleDescriptionBuilder.GetDateTimeScheduleDescription(schInfo.DateTimeScheduleInfo);
                    }
                    else
                    {
                        // System schedules have no start date, so today's date is sent in its
                        // place to keep the field count the same as for DateTime schedules.
                        returnValue = returnValue + splitStr + Routines.ConvertDateTimeStringToSystemFormat(DateTime.Today.Date.ToString(Routines.DateFormats[0], Routines.SchCultureInfo)); //convert system format to SCH format

                        returnValue = returnValue + splitStr + scheduleDescriptionBuilder.GetSystemScheduleDescription(schInfo.SystemScheduleInfo);
                    }

                    returnValue = returnValue + splitStr + schInfo.TargetPath;
                    returnValue = returnValue + splitStr + schInfo.Argument;

                    //Now the general data
                    if (schInfo.Type == ScheduleInfo.SchType.DateTime)
                    {
                        //<<Adding End date and time in schedule retriveal methods >>
                        returnValue = returnValue + splitStr + schInfo.DateTimeScheduleInfo.HasEndDate;
                        // The second argument to the conversion is passed only for the end date,
                        // here and in the System branch below.
                        returnValue = returnValue + splitStr + Routines.ConvertDateTimeStringToSystemFormat(schInfo.DateTimeScheduleInfo.EndDate, true);
                        returnValue = returnValue + splitStr + schInfo.DateTimeScheduleInfo.RepeatDuration;
                        returnValue = returnValue + splitStr + schInfo.DateTimeScheduleInfo.RepeatInterval;
                    }
                    else
                    {
                        // System schedules have no end date or repeat, so fixed placeholders
                        // (False, the minimum date, 0 and 0) keep the string the same length as
                        // for DateTime schedules.
                        returnValue = returnValue + splitStr + "False";

                        // DateTime.MinValue is formatted with the scheduler format and culture so
                        // that it goes through the same conversion as a real end date.
                        string emptyDate = DateTime.MinValue.ToString(Routines.DateTimeFormat, Routines.SchCultureInfo);

                        returnValue = returnValue + splitStr + Routines.ConvertDateTimeStringToSystemFormat(emptyDate, true); //convert system format to SCH format

                        //We are sending empty data in last batch as we don't need them as no repeat for system schedules
                        returnValue = returnValue + splitStr + 0;
                        returnValue = returnValue + splitStr + 0;
                    }

                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetScheduleData");

                    // The method returns only from here or with an empty string. An exception at
                    // any step discards the partly built value.
                    return returnValue;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// This method will get INDIVIDUAL schedule data without the general data such as next run time, status and many others
        /// </summary>
        /// <param name="scheduleName"></param>
        /// <returns></returns>
        public static string GetIndividualScheduleData(string scheduleName)
        {
            try
            {
                string returnValue = string.Empty;

                ScheduleInfoWithKey schInfoWithKey = GetScheduleByName(scheduleName);

                ScheduleInfo schInfo = schInfoWithKey.Schedule;

                // An unknown name gives an empty string, and so does an exception.
                if (schInfo != null)
                {
                    //For every MAIN SPLIT We will use two || signs as if the user entered space and we use split it then we will not be able to retrieve the right count
                    string splitStr = CommonStrings.MainSplitSTR;


                    DateTime dtSch;
                    switch (schInfo.Type)
                    {
                        case ScheduleInfo.SchType.DateTime:
                            DateTimeScheduleInfo dtSchInfo = schInfo.DateTimeScheduleInfo;

                            // As in GetScheduleData, a failed parse leaves dtSch at
                            // DateTime.MinValue. The date and the hour and minute fields then come
                            // from that value.
                            DateTime.TryParseExact(dtSchInfo.StartDateTime, Routines.DateTimeScheduleTimeFormat, Routines.SchCultureInfo, DateTimeStyles.None, out dtSch);
                            string strDate = dtSch.Date.ToString(Routines.DateFormats[0], Routines.SchCultureInfo);
                            returnValue = Routines.ConvertDateTimeStringToSystemFormat(strDate);

                            // The number of fields after the date depends on the subtype.
                            // OneTimeOnly adds none, Daily adds one, Weekly and Monthly add two,
                            // and MonthlyDOW adds three. The hour and minute always follow.
                            switch (dtSchInfo.Type)
                            {
                                case ScheduleInfo.DateTimeSchType.OneTimeOnly:
                                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetIndividualScheduleData - OneTimeOnly Type");
                                    break;
                                case ScheduleInfo.DateTimeSchType.Daily:
                                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetIndividualScheduleData - Daily Type");
                                    returnValue = returnValue + splitStr + dtSchInfo.DaysInterval.ToString();
                                    break;
                                case ScheduleInfo.DateTimeSchType.Weekly:
                                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetIndividualScheduleData - Weekly Type");
                                    returnValue = returnValue + splitStr + dtSchInfo.WeekDays.ToString();
                                    returnValue = returnValue + splitStr + dtSchInfo.WeeksInterval.ToString();
                                    break;
                                case ScheduleInfo.DateTimeSchType.Monthly:
                                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetIndividualScheduleData - Monthly Type");
                                    // A day of month is turned into a single bit: day 1 gives 1,
                                    // day 3 gives 4, and day 31 gives 2 to the power of 30, which
                                    // is 1073741824 and still fits in an int. Math.Pow returns a
                                    // double, so the value is cast.
                                    int monthDay = (int)Math.Pow(2, dtSchInfo.MonthlyDayOfMonth - 1);
                                    returnValue = returnValue + splitStr + monthDay.ToString();
                                    returnValue = returnValue + splitStr + dtSchInfo.MonthsOfYear.ToString();
                                    break;
                                case ScheduleInfo.DateTimeSchType.MonthlyDOW:
                                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetIndividualScheduleData - MonthlyDOW Type");
                                    returnValue = returnValue + splitStr + dtSchInfo.MonthlyDayOfWeek.ToString();
                                    returnValue = returnValue + splitStr + dtSchInfo.MonthlyWeekOfMonth.ToString();
                                    returnValue = returnValue + splitStr + dtSchInfo.MonthsOfYear.ToString();
                                    break;

                            }


                            // The hour and minute are sent as plain integers, with no padding.
                            returnValue = returnValue + splitStr + dtSch.Hour; //convert from system to SCH
                            returnValue = returnValue + splitStr + dtSch.Minute;//convert from system to SCH
                            break;

                        case ScheduleInfo.SchType.System:
                            //Add empty date as it should be in the schedules
                            DateTime emptyDate = DateTime.MinValue;

                            // Unlike the DateTime branch, this uses the default ToString, so the
                            // text follows the current culture of the thread.
                            returnValue = emptyDate.ToString();

                            switch (schInfo.SystemScheduleInfo.Type)
                            {
                                // Only Idle adds a field, the idle minutes. Logon and Startup
                                // return the date alone.
                                case ScheduleInfo.SystemSchType.Idle:
                                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetIndividualScheduleData - Idle Type");
                                    returnValue = returnValue + splitStr + schInfo.SystemScheduleInfo.IdleMinutes.ToString();
                                    break;
                                case ScheduleInfo.SystemSchType.Logon:
                                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetIndividualScheduleData - System Type");
                                    break;
                                case ScheduleInfo.SystemSchType.Startup:
                                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetIndividualScheduleData - System Type");
                                    break;
                            }
                            break;
                    }

                    return returnValue;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// This method will get the type of the schedule
        /// This is important for the client application to know what to show in the schedules maintenance window
        /// </summary>
        /// <param name="scheduleName"></param>
        /// <returns></returns>
        public static string GetScheduleType(string scheduleName)
        {
            // If the name is not found, or the type is not one of those listed, an empty string is
            // returned.
            string schType = string.Empty;

            try
            {
                ScheduleInfoWithKey schInfoWithKey = GetScheduleByName(scheduleName);

                ScheduleInfo schInfo = schInfoWithKey.Schedule;

                if (schInfo != null)
                {
                    // The returned strings are the CommonStrings names that the client maps to its
                    // maintenance window layouts.
                    switch (schInfo.Type)
                    {
                        case ScheduleInfo.SchType.DateTime:
                            switch (schInfo.DateTimeScheduleInfo.Type)
                            {
                                case ScheduleInfo.DateTimeSchType.OneTimeOnly:
                                    schType = CommonStrings.AutoIt_Schedule_OneTime;
                                    break;
                                case ScheduleInfo.DateTimeSchType.Daily:
                                    schType = CommonStrings.AutoIt_Schedule_Daily;
                                    break;
                                case ScheduleInfo.DateTimeSchType.Weekly:
                                    schType = CommonStrings.AutoIt_Schedule_Weekly;
                                    break;
                                case ScheduleInfo.DateTimeSchType.Monthly:
                                    schType = CommonStrings.AutoIt_Schedule_Monthly;
                                    break;
                                case ScheduleInfo.DateTimeSchType.MonthlyDOW:
                                    schType = CommonStrings.AutoIt_Schedule_Monthly_DOW;
                                    break;
                            }
                            break;
                        case ScheduleInfo.SchType.System:
                            switch (schInfo.SystemScheduleInfo.Type)
                            {
                                case ScheduleInfo.SystemSchType.Idle:
                                    schType = CommonStrings.AutoIt_Schedule_InactiveComputer;
                                    break;
                                case ScheduleInfo.SystemSchType.Logon:
                                    schType = CommonStrings.AutoIt_Schedule_OnUserLogon;
                                    break;
                                case ScheduleInfo.SystemSchType.Startup:
                                    schType = CommonStrings.AutoIt_Schedule_OnSystemBoot;
                                    break;
                            }
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
            }

            return schType;
        }

        /// <summary>
        /// This method will get the Disk schedules through the description text
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        public static List<ScheduleInfoWithKey> GetSchedulesByDescription(string description)
        {
            List<ScheduleInfoWithKey> schedulesList = new List<ScheduleInfoWithKey>();

            try
            {
                TaskSchedules taskSchedule = null;

                // Loading happens only when the cache is null. An empty dictionary just yields an
                // empty list.
                if (Routines.TaskSchedulesDictionary == null)
                {
                    GetAllSchedulesInList();
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "GetSchedulesByDescription");
                }

                //Now get all schedules
                foreach (var key in Routines.TaskSchedulesDictionary.Keys.ToArray())
                {
                    try
                    {
                        if (!Routines.TaskSchedulesDictionary.ContainsKey(key))
                        {
                            continue;
                        }

                        taskSchedule = Routines.TaskSchedulesDictionary[key];

                        if (taskSchedule == null)
                        {
                            continue;
                        }

                        if (taskSchedule._schedules != null && taskSchedule._schedules.Count > 0)
                        {
                            if (Routines.IsTaskScheduleForCurrentUserAndProduct(taskSchedule.GetScheduleXMLFilePath()))
                            {
                                // Descriptions are compared after ToLower on both sides, so the
                                // match ignores case in the current culture. A schedule with a
                                // null Description throws, and the whole file is then skipped by
                                // the inner catch.
                                schedulesList.AddRange(taskSchedule._schedules.ToArray().Cast<ScheduleInfo>().Where(schedule => schedule.Description.ToLower() == description.ToLower())
                                               .Select(schedule => new ScheduleInfoWithKey(key, schedule)).ToList());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
                    }
                    //end of for each loop
                }


            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
            }

            return schedulesList;
        }

        /// <summary>
        /// This method will return a list/array of STRING values as each string value will be a schedule name
        /// We first will need to make sure that all of the data is updated from the disk to avoid issues during real-time schedule update
        /// </summary>
        /// <returns></returns>
        public static string[] GetScheduleNamesList(string taskPath = "")
        {
            string[] scheduleNames = null;

            List<string> scheduleNamesList = new List<string>();

            try
            {
                TaskSchedules taskSchedule = null;

                // Without a taskPath the schedules are always reloaded from disk, so name lists
                // reflect edits made at run time. With a taskPath the cached data is reused.
                if (Routines.TaskSchedulesDictionary == null)
                {
                    GetAllSchedulesInList();
                }
                else if (string.IsNullOrEmpty(taskPath)) //if there is a specific type of task path then we shouldn't get all schedules again and again
                {
                    GetAllSchedulesInList();
                }

                //if still schedules is null, nothing can be done
                if (Routines.TaskSchedulesDictionary == null)
                    return scheduleNames;


                //Now get all schedules
                foreach (var key in Routines.TaskSchedulesDictionary.Keys.ToArray())
                {
                    try
                    {
                        if (!Routines.TaskSchedulesDictionary.ContainsKey(key))
                        {
                            continue;
                        }

                        taskSchedule = Routines.TaskSchedulesDictionary[key];

                        if (taskSchedule == null)
                        {
                            continue;
                        }

                        if (taskSchedule._schedules != null && taskSchedule._schedules.Count > 0)
                        {
                            // This pre-check skips a file in which no schedule's Argument
                            // matches taskPath, ignoring case as the per-schedule check does.
                            if (!string.IsNullOrEmpty(taskPath))
                            {
                                //Only filter schedules for task path like
                                //MSDOS in this case we should filter schedules only for the specified
                                //Task path
                                if (!taskSchedule._schedules.ToArray().Cast<ScheduleInfo>().Any(schedule => CheckTaskPath(schedule, taskPath)))
                                {
                                    continue;
                                }
                            }

                            //We need to make sure that schedule user and product match the action computer and product
                            if (Routines.IsTaskScheduleForCurrentUserAndProduct(taskSchedule.GetScheduleXMLFilePath()))
                            {
                                // With an empty taskPath, CheckTaskPath lets every schedule
                                // through. Otherwise only schedules whose Argument matches
                                // taskPath are kept.
                                scheduleNamesList.AddRange(taskSchedule._schedules.ToArray().Cast<ScheduleInfo>().Where(schedule => CheckTaskPath(schedule, taskPath))
                                                                .Select(schedule => schedule.Name).ToList());

                                if (!string.IsNullOrEmpty(taskPath))
                                {
                                    if (scheduleNamesList.Count > 0)
                                    {
                                        // With a taskPath, the search ends at the first file that
                                        // gives any names. Without one, names from all files are
                                        // gathered.
                                        break; //it means there is a match and we got it
                                    }
                                }
                            }


                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
                    }
                    //end of for each loop
                }


                // Schedules without a name are dropped, so the array holds only non-null names.
                scheduleNamesList = scheduleNamesList.Where(e => e != null).ToList();
                scheduleNames = scheduleNamesList.ToArray();
            }
            catch (Exception ex)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, ex.Message);
            }

            // Returns null if the cache is still null or an exception happened before the array
            // was built. Otherwise it returns an array, which may be empty.
            return scheduleNames;
        }

        /// <summary>
        /// This method will get the schedule data from the list and check if the task path is null or matched with the current
        /// task path in schedule item to return or ignore schedule
        /// </summary>
        /// <param name="schedule"></param>
        /// <param name="taskPath"></param>
        /// <returns></returns>
        static bool CheckTaskPath(ScheduleInfo schedule, string taskPath)
        {
            // An empty or null taskPath matches every schedule. Otherwise Argument and taskPath
            // are compared after ToLower.
            return string.IsNullOrEmpty(taskPath) || schedule.Argument.ToLower() == taskPath.ToLower();
        }

        /// <summary>
        /// This method will get the schudle through the name and full path of schedule xml that's associated with it
        /// </summary>
        /// <param name="scheduleName"></param>
        /// <param name="scheduleXMLFilePath"></param>
        /// <returns></returns>
        public static ScheduleInfoWithKey GetScheduleByNameAndFilePath(string scheduleName, string scheduleXMLFilePath)
        {
            ScheduleInfoWithKey schInfoWithKey = new ScheduleInfoWithKey(-1, null);

            try
            {
                //First retrieve the keyvalue pair
                KeyValuePair<int, TaskSchedules> tschKeyValuePair;

                //Nothing to get if there is no data to search from
                if (Routines.TaskSchedulesDictionary == null || Routines.TaskSchedulesDictionary.Count == 0)
                    return schInfoWithKey;

                //We will first check if the XML path exists before trying to get all schedules and searching for a specific schedule
                if (string.IsNullOrEmpty(scheduleXMLFilePath) || !File.Exists(scheduleXMLFilePath))
                    return schInfoWithKey;

                //Get the keyvalper matches specific for this schedule only
                tschKeyValuePair = Routines.TaskSchedulesDictionary.Where(keyValuePair => keyValuePair.Value != null && keyValuePair.Value.GetScheduleXMLFilePath().ToLower() == scheduleXMLFilePath.ToLower()).FirstOrDefault();

                TaskSchedules taskSchedule = tschKeyValuePair.Value;

                if (taskSchedule != null)
                {
                    if (taskSchedule._schedules != null && taskSchedule._schedules.Count > 0)
                    {
                        // Names are compared exactly, and only within the one file whose path
                        // matched.
                        schInfoWithKey = taskSchedule._schedules.ToArray().Cast<ScheduleInfo>().Where(schedule => schedule.Name == scheduleName).
                                         Select(schedule => new ScheduleInfoWithKey(tschKeyValuePair.Key, schedule)).FirstOrDefault();

                    }
                }
            }
            catch (Exception)
            {
                //ignore, as if nothing found it will return empty schedule (-1, null) and we will use this
                //info to schedule the task
            }

            // Any exception leaves the (-1, null) pair, which callers treat as not found.
            return schInfoWithKey;

        }

    }
}
