/*
 * Stores schedule containers (TaskStructure.TaskSchedules) as XML files and keeps the shared
 * in-memory dictionary Routines.TaskSchedulesDictionary in step with them. Every file read, write
 * or delete first waits in WaitTillFileIsInUse until its path is in neither static marker list,
 * then adds the path to one list and removes it again in a finally. The higher operations (add or
 * update, delete by name or by task, status and last-run updates, moving a task) change a
 * container in memory or a freshly read copy. They write it back through
 * SerializeTaskSchedulesToXML and put it into the dictionary through the lock-taking Add, Update
 * and Delete helpers. Most methods log failures and return a message string, with String.Empty
 * meaning success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using System.Threading;



namespace Automation.SchedulerLibrary
{
    /// <summary>
    /// Has only static members, so every caller shares the two marker lists and works on the one
    /// dictionary held in Routines.TaskSchedulesDictionary.
    /// </summary>
    public class ReadWriteTaskSchedules
    {
        /// <summary>
        /// Paths that a call in this class is writing or deleting right now. DeleteScheduleByTask
        /// also adds its path here, so reads and writes of that path wait for the delete to finish.
        /// </summary>
        public static List<String> FilesBeingSerialized = new List<String>();
        /// <summary>
        /// Paths being read by DeserializeTaskSchedulesFromXML. A path in either list makes
        /// WaitTillFileIsInUse keep waiting.
        /// </summary>
        public static List<String> FilesBeingDeserialized = new List<String>(); 

        /// <summary>
        /// This Method serializes the data from TaskSchedules object to xml file.
        /// </summary>
        /// <param name="taskSchedules">Task Schedule object.</param>
        /// <param name="filepath">Xml File path to serialize to.</param>
        /// <returns>String.Empty if no errors or the error message if errors.</returns>
        public static string SerializeTaskSchedulesToXML(TaskStructure.TaskSchedules taskSchedules, string filepath)
        {
            // Stays String.Empty on success, and each failure branch below replaces it with a
            // message that is returned to the caller.
            String status = String.Empty;
            // Gates the backup in the finally. It becomes true only after XmlSerializer.Serialize
            // has returned without throwing.
            bool success = false;
            bool fileMarked = false;
            try
            {
                // Configuration files are never serialized.
                if (Routines.IsConfigurationFile(filepath))
                    return String.Empty;
                // If another operation still has the path marked after about one second of
                // polling, the write is abandoned and the message is returned. Nothing has been
                // marked yet, so the finally removes no marker.
                if (!ReadWriteTaskSchedules.WaitTillFileIsInUse(filepath))
                {
                    status = "Serialization Failed for " + filepath + " as it is being serialized/deserializedfrom a different thread";
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Serialize TaskSchedules To XML : " + status); 
                    return status;
                }
                // The marker is added only after the wait succeeds, and the outer finally removes
                // it only when this call added it, so another thread's marker stays in place.
                ReadWriteTaskSchedules.FilesBeingSerialized.Add(filepath);
                fileMarked = true;

                // This will create the user directory if it doesn't exists.
                String directory = Directory.GetParent(filepath).ToString();
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                    Thread.Sleep(100);
                }

                // Filled through the ref argument of Routines.IsFileAccessible. It is closed in
                // the inner finally whenever it is not null.
                TextWriter writer = null;

                // A null container or an empty path writes nothing and returns a message, and
                // success stays false, so no backup is taken.
                if (!String.IsNullOrEmpty(filepath) && !(taskSchedules == null))
                {
                    // This serializes only when the file is not locked.
                    if (Routines.IsFileAccessible(filepath, ref writer))
                    {
                        try
                        {
                            if (writer != null)
                            {
                                XmlSerializer x = new XmlSerializer(typeof(TaskStructure.TaskSchedules));
                                // The whole container is written in a single call. Only after this
                                // returns does success become true.
                                x.Serialize(writer, taskSchedules);
                                success = true;
                            }
                            else
                            {
                                status = "Serialization Failed for " + filepath + " because stream writer is null.";
                            }
    
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Serialize TaskSchedules To XML : Schedule serialized to " + filepath);
                        }
                        catch (Exception e)
                        {
                            // An exception from the serializer becomes the returned status, and
                            // the writer is still closed by the inner finally.
                            status = e.Message;
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
                        }
                        finally
                        {
                            if (writer != null)
                            {
                                // Closing here releases the file whether or not serialization
                                // threw, before the marker is cleared in the outer finally.
                                writer.Close();
                            } 
                        }
                    }
                    else
                    {
                        status = "Serialization Failed for " + filepath + " because the file is either missing or the file access is denied.";
                    }
                }
                else
                {
                    status = "Serialization Failed for " + filepath + " because the filepath is null or is not accessible for writing.";
                }
            }
            catch (Exception e)
            {
                status = e.Message;
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
            }
            finally
            {
                // The marker is cleared before the backup is made, so any operation waiting on
                // this path can go on while the backup runs.
                if (fileMarked)
                    ReadWriteTaskSchedules.FilesBeingSerialized.Remove(filepath);
                // A backup is made only after a successful write, and only when
                // Routines.ApplicationSource is not Service.
                if (success && Routines.ApplicationSource != Routines.ApplicationSourceType.Service)
                {
                    Backup backupSchedules = new Backup();
                    backupSchedules.CreateBackupFromFile(filepath, Backup.FileType.TaskSchedules);
                }
                
            }
            // String.Empty here means either a successful write or a configuration-file path that
            // was skipped on purpose.
            return status;
        }
        
        /// <summary>
        /// This method deserializes the xml file to create TaskSchedules object.
        /// </summary>
        /// <param name="filepath">Xml file path to deserialize from.</param>
        /// <returns>TaskSchedules object.</returns>
        public static TaskStructure.TaskSchedules DeserializeTaskSchedulesFromXML(string filepath)
        {
            // True only once this call has put the path into FilesBeingDeserialized, so the
            // finally never removes a marker added by another thread.
            bool fileMarked = false;
            try
            {
                // A null or empty path returns null before any marker is added.
                if (String.IsNullOrEmpty(filepath))
                    return null;
                // Configuration files are never read here. Callers get null, the same result as a
                // failed read.
                if (Routines.IsConfigurationFile(filepath))
                    return null;
                // A path still marked after the wait returns null. Callers cannot tell this apart
                // from a missing or corrupt file.
                if (!ReadWriteTaskSchedules.WaitTillFileIsInUse(filepath))
                {
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "ALERT!! Deserialization of " + filepath + " has been avoided as it is being a serialized/deserialized from a different thread");
                    return null;
                }
                TaskStructure.TaskSchedules taskSchedules = null;
                
                // Marking the path as being read makes writers and deletes of the same path wait.
                // The finally removes the mark on every return and on every exception.
                ReadWriteTaskSchedules.FilesBeingDeserialized.Add(filepath);
                fileMarked = true;

                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Deserializing Schedule : Getting Resources....");

                FileStream reader = null;

                if (!string.IsNullOrEmpty(filepath))
                {
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Creating XML Reader....");

                    // The file is opened for exclusive read through Routines.IsFileAccessible,
                    // which returns the stream through ref. When it returns false, taskSchedules
                    // stays null and null is returned.
                    if (Routines.IsFileAccessible(filepath, ref reader, Routines.FileAccessRights.ExclusiveRead))
                    {
                        try
                        {
                            if (reader != null)
                            {
                                XmlSerializer x = new XmlSerializer(typeof(TaskStructure.TaskSchedules));
                                // Malformed XML makes Deserialize throw. The catch below logs it
                                // and leaves taskSchedules null, so a corrupt file also yields
                                // null.
                                taskSchedules = (TaskStructure.TaskSchedules)x.Deserialize(reader);
                            }
                            
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Schedule deserialized from: " + filepath);
                        }
                        catch (Exception e)
                        {
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
                        }
                        finally
                        {
                            if (reader != null)
                            {
                            reader.Close();
                            }
                        }
                    }
                }

                if(taskSchedules!= null){
                    // The path is stored on the container. The other methods read it back with
                    // GetScheduleXMLFilePath to decide which file to write or delete.
                    taskSchedules.SetScheduleXMLFilePath(filepath);
                    if (taskSchedules._schedules != null && taskSchedules._schedules.Count > 0)
                    {
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Deserialized Task Schedules contain " + taskSchedules._schedules.Count + " schedules.");
                    }
                }
                // The result is a new object read from disk, not the dictionary entry. Callers
                // that want memory updated must pass it to UpdateInGlobalDictionaryUsingLock
                // themselves, as the last-run and status updates do.
                return taskSchedules;
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
            }
            finally
            {
                if (fileMarked)
                    ReadWriteTaskSchedules.FilesBeingDeserialized.Remove(filepath);
            }
            // Reached only when an exception escaped the try, after the finally has cleared this
            // call's marker.
            return null;
        }

        /// <summary>
        /// Returns true as soon as the path is in neither marker list, and false when it stays
        /// busy. It does not mark the path itself; each caller adds its own marker after a true
        /// result.
        /// </summary>
        public static bool WaitTillFileIsInUse(String filepath)
        {
            try
            {
                int count = 0;
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Waiting for the file to be free....");
                // List.Contains uses ordinary case-sensitive string equality. "C:\S\a.xml" and
                // "c:\s\a.xml" are therefore separate markers and do not wait for each other.
                while (ReadWriteTaskSchedules.FilesBeingSerialized.Contains(filepath) || ReadWriteTaskSchedules.FilesBeingDeserialized.Contains(filepath))
                {
                    // Each pass sleeps 50 ms before count goes up, so the path is checked 21 times
                    // over 20 sleeps. That is about one second before false is returned.
                    if (count == 20)
                        return false;
                    Thread.Sleep(50);
                    count++;
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
            }
            // An exception while polling is logged and returns false, which callers treat the same
            // as a busy file.
            return false;
        }
        /// <summary>
        /// This method adds or updates the schedule in the Scheduler's xml's.
        /// </summary>
        /// <param name="taskPath">Path of the task</param>
        /// <param name="schInfo">Schedule object.</param>
        public static String AddUpdateSchedule(String taskPath, TaskStructure.ScheduleInfo schInfo, string loggedInUserForScheduleMigration="")
        {
            // Becomes the serializer's status at the end, so a failed write is reported even after
            // memory has been changed.
            string status = string.Empty;
            try
            {
                string updateFailedStatus = "Unable to update the schedule.";
                // A null schedule or one without a name returns a message before any directory,
                // file or dictionary entry is touched.
                if (schInfo == null || string.IsNullOrEmpty(schInfo.Name))
                {
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Schedule information passed is null or incomplete. Schedule task has been skipped.");
                    return "ScheduleInfo Cannot be null to Add the Schedule.";  
                }

                // By default the file belongs to the current Windows user, in lower case. A
                // non-empty loggedInUserForScheduleMigration replaces it and is used exactly as
                // given.
                string user = System.Environment.UserName.ToLower();
                if (!string.IsNullOrEmpty(loggedInUserForScheduleMigration))
                {
                    user = loggedInUserForScheduleMigration;
                }

                // The description is compared with Routines.DeployedTaskDescription ignoring case.
                // Source is set on the caller's own ScheduleInfo object, so the caller sees the
                // change too.
                if (!string.IsNullOrEmpty(schInfo.Description) && schInfo.Description.ToLower() == Routines.DeployedTaskDescription.ToLower())
                {
                    user = "allusers";
                    schInfo.Source = TaskStructure.ScheduleInfo.SchSource.ControlRoom; 
                }
                else
                {
                    schInfo.Source = TaskStructure.ScheduleInfo.SchSource.Client;
                }

                // The xml file depends on the current user name. If the schedule is created for a deployed task, the name of the config xml should be allusers.
                String configFileName = Routines.GetScheduleXMLFilePath(user, taskPath);
                // If the scheduler directory is not present, it has to be created.
                string strDirName = Path.GetDirectoryName(configFileName);
                TaskStructure.TaskSchedules taskSchedules = null;

                // The scheduler directory is created before the lookup and any write, so a first
                // schedule for a task can be saved.
                if (!Directory.Exists(strDirName))
                {
                    Directory.CreateDirectory(strDirName);
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Scheduler Directory created as it does not exist. Directory name : " + strDirName);
                }

                // First looks in memory for a schedule with this name in this file. A hit updates
                // that container in place, and the file is not re-read from disk.
                TaskStructure.ScheduleInfoWithKey scheduleWithKey = ScheduleRetrievalMethods.GetScheduleByNameAndFilePath(schInfo.Name, configFileName);
                if (scheduleWithKey.Schedule != null)
                {
                    // If the container refuses the update, the failure message is returned and
                    // nothing is written.
                    if (Routines.TaskSchedulesDictionary[scheduleWithKey.TaskScheduleKey].UpdateSchedule(schInfo))
                        taskSchedules = Routines.TaskSchedulesDictionary[scheduleWithKey.TaskScheduleKey];
                    else
                    {
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, updateFailedStatus);
                        return updateFailedStatus;
                    }     
                }
                else
                {
                    // With no in-memory hit, the file on disk is the source. An existing file is
                    // loaded, and a new empty container is made only when no file exists.
                    if (File.Exists(configFileName))
                    {
                        taskSchedules = ReadWriteTaskSchedules.DeserializeTaskSchedulesFromXML(configFileName);
                        if (taskSchedules == null || taskSchedules._schedules == null)
                        {
                            // Returning here keeps an existing file that could not be read,
                            // because it is busy, corrupt or a configuration file, from being
                            // overwritten by a container that holds only the new schedule.
                            status = "Either corrupted XML or Schedule config file " + configFileName + " is loaded in use.";
                            return status;
                        }
                        else
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Loaded " + taskSchedules._schedules.Count + " schedule(s) from the All Users Task Schedules.");
                    }
                    else
                    {
                        taskSchedules = new TaskStructure.TaskSchedules();
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "No Schedule found. Creating a new Container for schedules.");
                    }
                    // If no schedule found, add the schedule, else update it.
                    TaskStructure.ScheduleInfo schData = null;
                    if (taskSchedules._schedules != null && taskSchedules._schedules.Count>0)
                    {
                        // Matching is exact and case-sensitive on Name, and the first match wins.
                        schData = taskSchedules._schedules.ToArray().Cast<TaskStructure.ScheduleInfo>().Where(schedule => schedule.Name == schInfo.Name).FirstOrDefault();
                    }
                    
                    if (schData != null && schData.Name == schInfo.Name)
                    {
                       taskSchedules.UpdateSchedule(schInfo);
                       Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Schedule : " + schInfo.Name + "  updated in task schedules.");
                    }
                    else
                    {
                        // A new schedule starts with Status "Waiting", set on the caller's object
                        // before it is added.
                        schInfo.Status = TaskStructure.ScheduleInfo.Stage.Waiting.ToString();
                        taskSchedules.AddSchedule(schInfo);
                        if (taskSchedules != null && taskSchedules._schedules != null)
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Schedule added and now " + taskSchedules._schedules.Count + " schedule(s) in the Task Schedules.");
                    }

                    taskSchedules.SetScheduleXMLFilePath(configFileName);

                    int dictionaryKey = 0;

                    // The key is found or made under the dictionary lock, so two threads adding
                    // new files at the same time cannot pick the same max+1 key.
                    lock (Routines.TaskSchedulesDictionary)
                    {
                        //Search for the existing container in memory... 
                        dictionaryKey = RefreshScheduleAlgorithm.FindTaskScheduleKey(configFileName);
                        // A negative result means no container in memory is tied to this file.
                        // Example: existing keys {0, 3, 7} give the new key 8, and an empty
                        // dictionary gives 0.
                        if (dictionaryKey < 0)
                        {

                            // No container found...So, Create your own unique key.....
                            if (Routines.TaskSchedulesDictionary.Count == 0)
                                dictionaryKey = 0;
                            else
                            {
                                dictionaryKey = Routines.TaskSchedulesDictionary.Keys.Max() + 1;
                            }
                            // AddInGlobalDictionaryUsingLock locks the same dictionary again. A C#
                            // lock can be re-entered by the thread that holds it, so this nested
                            // lock does not block.
                            AddInGlobalDictionaryUsingLock(dictionaryKey, taskSchedules);
                        }
                        else
                        {
                            // A key that was found but is no longer in the dictionary is not
                            // reused. The container is stored under a fresh max+1 key instead.
                            if (Routines.TaskSchedulesDictionary.ContainsKey(dictionaryKey))
                            {
                                UpdateInGlobalDictionaryUsingLock(dictionaryKey, taskSchedules);
                            }
                            else
                            {
                                dictionaryKey = Routines.TaskSchedulesDictionary.Keys.Max() + 1;
                                AddInGlobalDictionaryUsingLock(dictionaryKey, taskSchedules);
                            }
                        }
                    }

                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Task Schedule Schedule Added at key based on file path.");
                }
                // Both branches end here. The container, updated in memory or loaded from disk, is
                // written to configFileName, and the writer's status becomes the return value.
                if (taskSchedules != null && !string.IsNullOrEmpty(configFileName))
                {
                    status = SerializeTaskSchedulesToXML(taskSchedules, configFileName);
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Task Schedules serialized to the schedule config file.");
                }
            }
            // When length of filepath > 260 characters
            catch (PathTooLongException e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
                return "Operation Failed....Path Too Long Exception...\r\n" + Environment.NewLine + Environment.NewLine + e.Message;
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
                return "Error Occurred while scheduling the task. Error Message: " + e.Message;
            }
            return status;
        }

        /// <summary>
        /// This method updates the last run time of the given schedules in their schedule config files.
        /// </summary>
        /// <param name="scheduleList">Schedules to update.</param>
        /// <param name="lastRunTime">Last run time to set.</param>
        public static void UpdateLastRunTimeInTaskSchedules(List<TaskStructure.ScheduleData> scheduleList, string lastRunTime)
        {
            // Only the core scheduler instance writes run times. Any other instance returns at
            // once without logging.
            if (!Routines.IsThisCoreSchedulerInstance()) return;
            try
            {
                if (scheduleList == null || scheduleList.Count <= 0)
                {
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "UPDATE TASK SCHEDULES FAIL: Schedule list is null or empty.");
                    return;
                }
                // Sorts the caller's list in place by XMLFilePath. Distinct then keeps one entry
                // per file, so each file is read and written once, however many of its schedules
                // ran.
                scheduleList.Sort((e, t) => e.XMLFilePath.CompareTo(t.XMLFilePath));
                // Example: schedules from a.xml, b.xml and a.xml give the paths [a.xml, b.xml].
                // The pass for a.xml then updates both of its schedules together.
                List<String> XMLFilePaths = scheduleList.Select(e => e.XMLFilePath).Distinct().ToList();

                TaskStructure.TaskSchedules taskSchedules = null;
                List<TaskStructure.ScheduleData> list = null;

                if (XMLFilePaths != null && XMLFilePaths.Count > 0)
                {
                    foreach (String xmlFile in XMLFilePaths)
                    {
                        // Each file is read fresh from disk rather than taken from the dictionary.
                        // The copy read here then replaces the in-memory entry.
                        taskSchedules = ReadWriteTaskSchedules.DeserializeTaskSchedulesFromXML(xmlFile);
                        // A file that is busy or unreadable is skipped, and the other files are
                        // still updated.
                        if (taskSchedules == null || taskSchedules._schedules == null)
                            continue;
                        // Picks the caller's schedules that belong to this file, by exact path
                        // equality.
                        list = scheduleList.Where(schData => schData.XMLFilePath == xmlFile).ToList(); 
                        foreach (TaskStructure.ScheduleData schData in list)
                        {
                            // A schedule is matched by name within its own file only, and a name
                            // no longer in the file is skipped. The same run time string is
                            // applied to every schedule in the list.
                            TaskStructure.ScheduleInfo ranSchedule = taskSchedules._schedules.ToArray().Cast<TaskStructure.ScheduleInfo>().Where(schedule => schedule.Name == schData.ScheduleName).FirstOrDefault();
                            if (ranSchedule != null)
                                ranSchedule.LastRunTime = lastRunTime;
                        }
                        if (list.Count > 0)
                        {
                            // The key of the first ScheduleData in the group is used for the whole
                            // file. The dictionary entry is replaced before the file is written.
                            UpdateInGlobalDictionaryUsingLock(list[0].TaskScheduleKey, taskSchedules);
                            SerializeTaskSchedulesToXML(taskSchedules, xmlFile);
                            if(list!= null)
                                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Last run time for " + list.Count + " schedule(s) updated.");
                        }
                    }
                }
                else
                {
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "No configuration task schedules found");
                }
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Last run time updated.");
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
            }
        }
        
        /// <summary>
        /// This method allows to change the status of the schedule.
        /// </summary>
        /// <param name="scheduleData">scheduleData object of the specific schedule to change.</param>
        /// <param name="status">Status to update to the schedule.</param>
        /// <returns>String.Empty if the status was written, else the error message.</returns>
        public static String UpdateScheduleStatusText(TaskStructure.ScheduleInfoWithKey scheduleData, string status)
        {
            // A non-core instance returns String.Empty, the same value as a successful write.
            if (!Routines.IsThisCoreSchedulerInstance()) return String.Empty;
            try
            {
                // The file path comes from the in-memory container at the given key. A key that is
                // not in the dictionary throws, and the message is returned by the catch.
                string filePath = Routines.TaskSchedulesDictionary[scheduleData.TaskScheduleKey].GetScheduleXMLFilePath();
                // The status is changed on a fresh copy read from disk, not on the dictionary
                // entry. That copy then replaces the entry below.
                TaskStructure.TaskSchedules taskSchedules = ReadWriteTaskSchedules.DeserializeTaskSchedulesFromXML(filePath);
                
                //Code for debugging purpose only.
                if (taskSchedules!= null && taskSchedules._schedules != null)
                {
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Schedules deserialized : " + taskSchedules._schedules.Count);
                }
                

                // A file that could not be read, or a schedule no longer in it, fails here and the
                // message is returned.
                TaskStructure.ScheduleInfo changedSchedule = taskSchedules._schedules.ToArray().Cast<TaskStructure.ScheduleInfo>().Where(schedule => schedule.Name == scheduleData.Schedule.Name).FirstOrDefault();
                changedSchedule.Status = status;
                // The writer's status is what the method returns. The dictionary entry below is
                // replaced whether or not this write succeeded.
                String writeStatus = SerializeTaskSchedulesToXML(taskSchedules, filePath);
                if (!String.IsNullOrEmpty(filePath))
                {
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Serialized Task Schedules to File : " + filePath);
                }
                UpdateInGlobalDictionaryUsingLock(scheduleData.TaskScheduleKey, taskSchedules);
                return writeStatus;
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
                return e.Message;
            }
        }

        /// <summary>
        /// This method deletes the taskschedule from dictionary as well as from memory.
        /// </summary>
        /// <param name="scheduleName">Name of the schedule to be deleted.</param>
        /// <returns>String.Empty if no exception or error message if errors.</returns>
        public static String DeleteScheduleByName(string scheduleName)
        {
            try
            {
                // Returned when the container at the found key reports that it did not delete the
                // schedule.
                string status = "Unable to delete schedule";
                if (!String.IsNullOrEmpty(scheduleName))
                {
                    // The name is looked up across all containers in memory. The container at the
                    // returned key removes the schedule in memory first, and the file is changed
                    // afterwards.
                    TaskStructure.ScheduleInfoWithKey scheduleWithKey = ScheduleRetrievalMethods.GetScheduleByName(scheduleName);
                    if (Routines.TaskSchedulesDictionary[scheduleWithKey.TaskScheduleKey].DeleteScheduleByName(scheduleName))
                    {
                        TaskStructure.TaskSchedules taskSchedules = Routines.TaskSchedulesDictionary[scheduleWithKey.TaskScheduleKey];

                        if (taskSchedules == null)
                            return status;

                        //Since, the schedule is already deleted in dictionary, now serialize back the task schedules..

                        // If no schedules remain after deleting the schedule, the config file is deleted.
                        if (taskSchedules._schedules == null || taskSchedules._schedules.Count == 0)
                        {
                            // When the last schedule is gone, the file is deleted instead of being
                            // written empty. The empty container itself stays in the dictionary.
                            string configFileToDelete = taskSchedules.GetScheduleXMLFilePath();
                            if (!string.IsNullOrEmpty(configFileToDelete) && File.Exists(configFileToDelete))
                            {
                                // The delete waits for other reads and writes of the file. A busy
                                // file returns a message, and the schedule has already been
                                // removed from memory.
                                if (!ReadWriteTaskSchedules.WaitTillFileIsInUse(configFileToDelete))
                                {
                                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Deletion failed for the schedule config file as it is being serialized/deserialized from a different thread");
                                    return "Delete Failed for the schedule config file as it is being serialized/deserializedfrom a different thread";
                                }
                                status = Routines.DeleteFile(configFileToDelete);
                                if (!string.IsNullOrEmpty(status))
                                {
                                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Unable to delete the schedule config file.");
                                    return status;
                                }
                            }
                            // A failed delete has returned its status above.
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Since schedules count is 0 after deleting one instance so deleting the config file. Requested schedule is deleted from TaskSchedules.");
                        }
                        else
                        {
                            // Writes the remaining schedules back to the path the container was
                            // loaded from, and returns the writer's status when it is not empty.
                            status = SerializeTaskSchedulesToXML(taskSchedules, taskSchedules.GetScheduleXMLFilePath());
                            if (!string.IsNullOrEmpty(status))
                                return status;
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Task Schedule Serialized so requested schedule is deleted from TaskSchedules.");
                        }
                    }
                    else
                    {
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, status);
                        return status;
                    }
                }
                else
                {
                    // A null or empty name is only logged, and the method then returns
                    // String.Empty, the same value as a successful delete.
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Schedule name passed is null.");
                }
                return String.Empty;
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
                return e.Message;
            }
        }

        /// <summary>
        /// This method deletes the schedule config xml file for the task.
        /// </summary>
        /// <param name="schedulefilepath">Schedule config xml file path or the task path.</param>
        /// <returns>String.Empty if no exception or error message if errors.</returns>
        public static String DeleteScheduleByTask(string schedulefilepath)
        {
            // The argument may be a schedule XML path or a task path. Any extension other than
            // ".xml" (compared ignoring case) is mapped to the current user's schedule file for
            // that task through Routines.GetScheduleXMLFilePath.
            string deletingPath = schedulefilepath;
            bool fileMarked = false;
            if (Path.GetExtension(schedulefilepath).ToLower() != ".xml")
                deletingPath = Routines.GetScheduleXMLFilePath(System.Environment.UserName.ToLower(), schedulefilepath);

            try
            {
                if (!String.IsNullOrEmpty(schedulefilepath))
                {
                    // Only an existing file is waited on, marked and deleted. The marker's removal
                    // in the finally depends on fileMarked, not on whether the delete succeeded.
                    if (File.Exists(deletingPath))
                    {
                        if (!ReadWriteTaskSchedules.WaitTillFileIsInUse(deletingPath))
                        {
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Deletion failed for the schedule config file as it is being serialized/deserializedfrom a different thread");
                            return "Delete Failed for the schedule config file as it is being serialized/deserializedfrom a different thread";
                        }
                        // While the file is being deleted its path is marked as "being
                        // serialized", so concurrent reads and writes of it wait. The finally
                        // clears this call's mark, and leaves another thread's in place.
                        ReadWriteTaskSchedules.FilesBeingSerialized.Add(deletingPath);
                        fileMarked = true;
                        // Routines.DeleteFile returns String.Empty on success, or a message that
                        // is passed back to the caller unchanged.
                        String status = Routines.DeleteFile(deletingPath);
                        if (String.IsNullOrEmpty(status))
                        {
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Task configuration file deleted...");
                        }
                        else
                            return status;
                    }
                }
                // A missing file returns String.Empty, the same value as a delete; a delete that
                // failed in Routines.DeleteFile returns its message above.
                return String.Empty;
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
                return e.Message;
            }
            finally
            {
                if (fileMarked) ReadWriteTaskSchedules.FilesBeingSerialized.Remove(deletingPath);
            }
        }

        // Used to update the task schedule context when the task is moved to another folder.
        /// <summary>
        /// This method updates all the schedules containing the old path to the new path.
        /// </summary>
        /// <param name="oldFilePath">Old task path.</param>
        /// <param name="newFilePath">New task path.</param>
        public static void UpdateSchedulesWithNewTaskPath(string oldFilePath, string newFilePath)
        {
            // Only the core scheduler instance rewrites schedules after a task moves.
            if (!Routines.IsThisCoreSchedulerInstance()) return;

            List<TaskStructure.ScheduleInfoWithKey> scheduleList = new List<TaskStructure.ScheduleInfoWithKey>();
            
            try
            {
                // With no dictionary in memory, all schedules are loaded first through
                // ScheduleRetrievalMethods.GetAllSchedulesInList. A non-empty status from it stops
                // the update without logging.
                if (Routines.TaskSchedulesDictionary == null)
                {
                    string scheduleStatus = ScheduleRetrievalMethods.GetAllSchedulesInList();
                    if (!string.IsNullOrEmpty(scheduleStatus))
                        return;
                }
                // An empty new path is only logged, and the update goes on with it.
                if (string.IsNullOrEmpty(newFilePath))
                {
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "New File Path : " + newFilePath);
                }

                // This product-folder segment is removed from the schedule file path before the
                // EndsWith test, which matches the task-relative path with the schedule file's
                // extension added, as the schedule file path holds it.
                string schedulerFolder = Routines.BaseProductName + @"\" + Routines.BaseProductName;
                string newTaskPath = string.Empty;
                // The keys are copied to an array first, because the loop removes and adds
                // dictionary entries while it runs.
                int[] scheduleKeys = Routines.TaskSchedulesDictionary.Keys.ToArray();
                foreach (int key in scheduleKeys)
                {
                    try
                    {
                        // A key from the copy may have been removed since the copy was taken, so
                        // it is checked again before use.
                        if (Routines.TaskSchedulesDictionary.ContainsKey(key))
                        {
                            TaskStructure.TaskSchedules taskSchedules = Routines.TaskSchedulesDictionary[key];
                            if (taskSchedules != null)
                            {
                                if (taskSchedules._schedules != null && taskSchedules._schedules.Count > 0)
                                {
                                    string scheduleFile = taskSchedules.GetScheduleXMLFilePath();
                                    bool success = false;
                                    // The test is a case-sensitive suffix match, so the
                                    // task-relative old path with the schedule file extension must
                                    // match exactly.
                                    if (scheduleFile.Replace(@"\\" + schedulerFolder + @"\", "").EndsWith(oldFilePath + AppConstants.Constants.Schedule_FileExt))
                                    {
                                        newTaskPath = string.Empty;
                                        // Only schedule files of the current user and product are
                                        // rewritten. A match for another user is skipped.
                                        if (Routines.IsTaskScheduleForCurrentUserAndProduct(scheduleFile))
                                        {
                                            for (int i = 0; i < taskSchedules._schedules.Count; i++)
                                            {
                                                TaskStructure.ScheduleInfo schedule = (TaskStructure.ScheduleInfo)taskSchedules._schedules[i];
                                                // The loop stops at the first schedule whose
                                                // Argument does not contain the old path, so
                                                // schedules after it in the container keep their old
                                                // Argument. Replace changes every occurrence of the
                                                // old path in the string.
                                                if (schedule.Argument.Contains(oldFilePath))
                                                {
                                                    schedule.Argument = schedule.Argument.Replace(oldFilePath, newFilePath);

                                                    // The new file name is built from the first changed
                                                    // Argument, after the old path inside it has been
                                                    // replaced.
                                                    if (string.IsNullOrEmpty(newTaskPath))
                                                        newTaskPath = schedule.Argument;

                                                    taskSchedules._schedules[i] = schedule;
                                                    if (taskSchedules != null && taskSchedules._schedules[i] != null)
                                                    {
                                                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Updated Args for " + ((TaskStructure.ScheduleInfo)taskSchedules._schedules[i]).Name);
                                                    }
                                                    success = true;
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                            if (success)
                                            {
                                                // The new schedule file is always named for the
                                                // current Windows user, in lower case.
                                                string configFileName = Routines.GetScheduleXMLFilePath(System.Environment.UserName.ToLower(), newTaskPath);
                                                taskSchedules.SetScheduleXMLFilePath(configFileName);
                                                string writeStatus = SerializeTaskSchedulesToXML(taskSchedules, configFileName);

                                                // The moved container is added under a fresh max+1
                                                // key, and the entry under the old key is removed.
                                                int dictionaryKey = Routines.TaskSchedulesDictionary.Keys.Max() + 1;
                                                DeleteInGlobalDictionaryUsingLock(key);
                                                AddInGlobalDictionaryUsingLock(dictionaryKey, taskSchedules);
                                                // The old file is deleted only when the new one was
                                                // written and its path differs from the new one
                                                // ignoring case, so a rename that changes only case
                                                // keeps the file that was just written.
                                                if (scheduleFile.ToLower() != configFileName.ToLower() && string.IsNullOrEmpty(writeStatus))
                                                {
                                                    // The stored files created for machine and specific user will be deleted...
                                                    DeleteScheduleByTask(scheduleFile);
                                                }

                                                // Deletes the empty scheduler folders...
                                                DeleteFolderIfEmpty(scheduleFile);

                                                // Stops at the first container that was moved.
                                                // Further containers whose file matches the old path
                                                // are not handled in this call.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An error in one container is logged, and the loop goes on to the next
                        // key.
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
                    }
                }
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Updated schedule context for new task.");
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
            }
        }

        /// <summary>
        /// This method updates the schedule.
        /// </summary>
        /// <param name="scheduleInfoWithKey">ScheduleInfoWithKey containing the schedule data and the container key.</param>
        /// <returns>Error Message if exception or a failed write, else empty string.</returns>
        public static String UpdateSchedule(TaskStructure.ScheduleInfoWithKey scheduleInfoWithKey)
        {
            try
            {
                string status = "Schedule not updated.";
                // A null schedule or a key not in the dictionary returns "Schedule not updated."
                // and leaves the file untouched.
                if (scheduleInfoWithKey.Schedule == null || !Routines.TaskSchedulesDictionary.ContainsKey(scheduleInfoWithKey.TaskScheduleKey))
                {
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Incomplete Schedule Information. Unable to update schedule..");
                    return status;
                }
                TaskStructure.TaskSchedules taskSchedules = Routines.TaskSchedulesDictionary[scheduleInfoWithKey.TaskScheduleKey];
                if (taskSchedules == null)
                    return status;
                // Searches by exact, case-sensitive name and replaces the whole ScheduleInfo
                // object at the first match.
                for (int i = 0; i < taskSchedules._schedules.Count; i++)
                {
                    if (((TaskStructure.ScheduleInfo)taskSchedules._schedules[i]).Name == scheduleInfoWithKey.Schedule.Name)
                    {
                        taskSchedules._schedules[i] = scheduleInfoWithKey.Schedule;
                        // The container here is the same object that already sits in the
                        // dictionary, so this call only stores that same reference again.
                        UpdateInGlobalDictionaryUsingLock(scheduleInfoWithKey.TaskScheduleKey, taskSchedules);
                        status = SerializeTaskSchedulesToXML(taskSchedules, taskSchedules.GetScheduleXMLFilePath());
                        if (scheduleInfoWithKey.Schedule != null)
                        {
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Task Schedule Updated..." + scheduleInfoWithKey.Schedule.Name);
                        }
                        // The writer's status is returned, so a file that was not written is
                        // reported.
                        return status;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
                return e.Message;
            }
            // Also reached when no schedule in the container has the given name. That case returns
            // String.Empty, the same value as a successful update.
            return String.Empty;
        }
        /// <summary>
        /// This function deletes the relevant scheduler directory recursively if it is empty...
        /// The innermost empty folder is deleted first and then its empty parent folders.
        /// </summary>
        /// <param name="dirPath">Path of the schedule file or folder.</param>
        public static void DeleteFolderIfEmpty(String dirPath)
        {
            // Only the core scheduler instance removes scheduler folders.
            if (!Routines.IsThisCoreSchedulerInstance()) return;

            try
            {
                // Example: "C:\S\U\T\f.xml" splits into [C:, S, U, T, f.xml]. Removing "f.xml"
                // from the string leaves "C:\S\U\T\", which is the folder checked here.
                List<String> dirs = dirPath.Trim().Split('\\').ToList<String>();
                // A trailing backslash leaves an empty last segment, which is dropped so that the
                // real last name is removed from the path.
                if(dirs.Last()== string.Empty)
                {
                    dirs.RemoveAt(dirs.Count - 1);
                }

                string fileNameWithExtension = dirs.Last();
                int indexOfFile = dirPath.LastIndexOf(fileNameWithExtension);
                dirPath = dirPath.Remove(indexOfFile, fileNameWithExtension.Length);

                dirs.RemoveAt(dirs.Count - 1);
                // Only a folder with no files and no subfolders is deleted. The first non-empty
                // folder stops the climb.
                if (Directory.GetFiles(dirPath).Length == 0 && Directory.GetDirectories(dirPath).Length == 0)
                {

                    Directory.Delete(dirPath);
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, "Folder " + dirPath + " deleted...");
                    if (dirs != null && dirs.Count > 0)
                    {
                        dirPath = string.Empty;
                        // The rebuilt path ends with the folder that was just deleted. The next
                        // call treats that last segment as the name to strip, so each call moves
                        // one level up. Example: "C:\S\U\T\" leads to a check of "C:\S\U".
                        foreach (String dir in dirs)
                        {
                            if (dir != string.Empty)
                            {
                                dirPath = dirPath + dir + @"\";
                            }
                        }
                        if (!string.IsNullOrEmpty(dirPath))
                        {
                            DeleteFolderIfEmpty(dirPath);
                        }
                    }
                } 
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a key that is already present. That exception is logged and the
        /// method returns false, so the existing entry stays in place.
        /// </summary>
        public static bool AddInGlobalDictionaryUsingLock(int key, TaskStructure.TaskSchedules taskSchedule)
        {
            bool addedSuccesfully = false;
            try
            {
                lock (Routines.TaskSchedulesDictionary)
                {
                    Routines.TaskSchedulesDictionary.Add(key, taskSchedule);
                    addedSuccesfully = true;
                }
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
            }
            return addedSuccesfully;
        }

        /// <summary>
        /// Replaces an entry only when the key is present, and never adds one. A missing key
        /// returns false.
        /// </summary>
        public static bool UpdateInGlobalDictionaryUsingLock(int key, TaskStructure.TaskSchedules taskSchedule)
        {
            bool updatedSuccesfully = false;
            try
            {
                lock (Routines.TaskSchedulesDictionary)
                {
                    if (Routines.TaskSchedulesDictionary.ContainsKey(key))
                    {
                        Routines.TaskSchedulesDictionary[key] = taskSchedule;
                        updatedSuccesfully = true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
            }
            return updatedSuccesfully;
        }

        /// <summary>
        /// Returns false when the key is absent, so removing an entry twice does no harm.
        /// </summary>
        public static bool DeleteInGlobalDictionaryUsingLock(int key)
        {
            bool DeletedSuccesfully = false;
            try
            {
                lock (Routines.TaskSchedulesDictionary)
                {
                    if (Routines.TaskSchedulesDictionary.ContainsKey(key))
                    {
                        Routines.TaskSchedulesDictionary.Remove(key);
                        DeletedSuccesfully = true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, e.Message);
            }
            return DeletedSuccesfully;
        }

        /// <summary>
        /// This will fetch the current user's configuration file for the provided task and remove the schedule in it. This method is irrespective of source of schedule...
        /// </summary>
        /// <param name="scheduleName">Name of the schedule to be deleted.</param>
        /// <param name="taskFilePath">Path of the task.</param>
        /// <returns>String.Empty if no errors or the error message if errors.</returns>
        public static string DeleteScheduleByNameAndTaskPath(string scheduleName, string taskFilePath)
        {
            string status = string.Empty;
            try
            {
                // A null or empty dictionary returns String.Empty without looking at the disk.
                if (Routines.TaskSchedulesDictionary == null || Routines.TaskSchedulesDictionary.Count == 0)
                    return string.Empty;

                // The path is lower-cased and so are the container paths compared below, so the
                // container is matched ignoring case. A file that does not exist returns an empty
                // string.
                string scheduleXMLFilePath = Routines.GetScheduleXMLFilePath(System.Environment.UserName.ToLower(), taskFilePath).ToLower();
                if (string.IsNullOrEmpty(scheduleXMLFilePath) || !File.Exists(scheduleXMLFilePath))
                    return "";
                
                // The first container whose stored path matches is used. Containers with a null
                // value are skipped.
                TaskStructure.TaskSchedules taskSchedule = Routines.TaskSchedulesDictionary.Where(keyValuePair => keyValuePair.Value != null && keyValuePair.Value.GetScheduleXMLFilePath().ToLower() == scheduleXMLFilePath).Select(keyValuePair => keyValuePair.Value).FirstOrDefault();
                // No matching container, or one with no schedules, ends with String.Empty. So does
                // a name that DeleteScheduleByName does not find.
                if (taskSchedule != null && taskSchedule._schedules != null && taskSchedule._schedules.Count > 0)
		{
                    if (taskSchedule.DeleteScheduleByName(scheduleName))
                    {
                        //Since, the schedule is already deleted in dictionary, now serialize back the task schedules..

                        // If no schedules remain after deleting the schedule, the config file is deleted.
                        if (taskSchedule._schedules == null || taskSchedule._schedules.Count == 0)
                        {
                            // When the last schedule is removed, the file is deleted after the
                            // usual wait, and Routines.DeleteFile's status is returned. The empty
                            // container stays in the dictionary.
                            if (!ReadWriteTaskSchedules.WaitTillFileIsInUse(scheduleXMLFilePath))
                            {
                                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Deletion failed for the schedule config file as it is being serialized/deserializedfrom a different thread");
                                return "Delete Failed for the schedule config file as it is being serialized/deserializedfrom a different thread";
                            }
                            status = Routines.DeleteFile(scheduleXMLFilePath);
                        }
                        else
                        {
                            // The remaining schedules are written back to the lower-cased path
                            // computed above, and a failed write is returned.
                            status = SerializeTaskSchedulesToXML(taskSchedule, scheduleXMLFilePath);
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Task Schedule Serialized so requested schedule is deleted from TaskSchedules.");
                        }
                    }
		}
            }
            catch (Exception ex)
            {
                // The error is logged at DEBUG level, and its message becomes the returned status.
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Exception occured while deleting the task : " + ex.Message);
                status = ex.Message;
            }
            return status;
        }
    }

    
}
