/*
 * Keeps the in-memory schedule dictionary, Routines.TaskSchedulesDictionary, in step with the XML
 * schedule files in one directory tree, using a single static FileSystemWatcher.
 * WatchScheduleDirectory builds the watcher and attaches three handlers. Each handler skips
 * configuration files, waits until the file can be used, then maps the file path to a dictionary
 * key with FindTaskScheduleKey. A change re-reads the schedule at its key, a deletion removes the
 * key, and a creation adds the file under a new key. StopScheduleDirectoryWatcher detaches and
 * disposes the watcher, after which watching can start again; failures are logged and reported as
 * strings or flags rather than thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Automation.SchedulerLibrary;

namespace Automation.SchedulerLibrary
{
    public class RefreshScheduleAlgorithm
    {
        /// <summary>
        /// The one watcher shared by all calls; null means nothing is being watched, and both the
        /// start and the stop method test it to decide whether to act.
        /// </summary>
        private static FileSystemWatcher scheduleWatcher;

        /// <summary>
        /// Watch the directory containing the serialized schedules(TaskSchedules)
        /// </summary>
        /// <param name="scheduleDirectoryPath">Scheduler Task Schedules Directory Path where all serialized TaskSchedules are stored</param>
        /// <returns>blank if operation is success , error message in one or result comes from failure</returns>
        public static string WatchScheduleDirectory(string scheduleDirectoryPath)
        {
            // Returns an empty string on success or when a watcher already exists, so a second
            // call without a stop in between changes nothing; otherwise it returns the reason,
            // which is also logged.
            string errorMessage = string.Empty;
            try
            {
                if (RefreshScheduleAlgorithm.scheduleWatcher == null)
                {
                    if (string.IsNullOrEmpty(scheduleDirectoryPath))
                    {
                        errorMessage = "Schedules Directory Path is empty to start Directory Watcher";
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, errorMessage);
                        return errorMessage;
                    }

                    if (!Directory.Exists(scheduleDirectoryPath))
                    {
                        errorMessage = string.Concat("Schedules Directory Path '", scheduleDirectoryPath, "' doesnot Exists to start Directory Watcher, Please check and re-start service");
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, errorMessage);
                        return errorMessage;
                    }

                    // Subfolders are watched too, so a schedule file moved into a nested folder
                    // still raises events; the filter limits events to XML files. Last-access
                    // changes are left out: each read of a handler would raise another one.
                    RefreshScheduleAlgorithm.scheduleWatcher = new FileSystemWatcher
                    {
                        Path = scheduleDirectoryPath,
                        IncludeSubdirectories = true,
                       
                        NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime | NotifyFilters.Security,
                        
                        Filter = "*.xml"
                    };
                    
                    RefreshScheduleAlgorithm.scheduleWatcher.Changed += new FileSystemEventHandler(RefreshScheduleAlgorithm.OnScheduleFileChanged);
                    
                    RefreshScheduleAlgorithm.scheduleWatcher.Created += new FileSystemEventHandler(RefreshScheduleAlgorithm.OnScheduleFileCreated);
                    
                    RefreshScheduleAlgorithm.scheduleWatcher.Deleted += new FileSystemEventHandler(RefreshScheduleAlgorithm.OnScheduleFileDeleted);
                    
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Watching events in scheduler tasks directory...");

                    // Events are switched on only after the three handlers are attached, so no
                    // event fires before a handler is there to take it.
                    RefreshScheduleAlgorithm.scheduleWatcher.EnableRaisingEvents = true;
                }
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
                // An exception becomes the returned message instead of escaping to the caller.
                errorMessage = exception.Message;
            }
            return errorMessage;
        }

        private static void OnScheduleFileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.FullPath))
                {
                    // Configuration files in the watched tree are not schedules, so all three
                    // handlers leave the dictionary alone for them.
                    if (Routines.IsConfigurationFile(e.FullPath))
                        return;

                    // If the wait for the file runs out, this event is dropped, and the loaded
                    // schedule stays as it was until a later event for the same file.
                    if (!ReadWriteTaskSchedules.WaitTillFileIsInUse(e.FullPath))
                    {
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Wait time for file exceeded! Aborting Task Schedule update (Scheduler Directory event)!");
                        return;
                    }

                    int scheduleKey = RefreshScheduleAlgorithm.FindTaskScheduleKey(e.FullPath);
                    //update schedules at perticular key, but if the changed one is not added/not exists then just ignore it
                    if (scheduleKey != -1)
                    {
                        // The refresh re-reads the path stored on the entry, which
                        // FindTaskScheduleKey matched to this file without regard to case.
                        RefreshScheduleAlgorithm.RefreshSchedulesAtKey(scheduleKey);
                    }
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Schedule has changed");
                }
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
        }

        private static void OnScheduleFileDeleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.FullPath))
                {
                    if (Routines.IsConfigurationFile(e.FullPath))
                        return;

                    if (!ReadWriteTaskSchedules.WaitTillFileIsInUse(e.FullPath))
                    {
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Wait time for file exceeded! Aborting Task Schedule update (Scheduler Directory event)!");
                        return;
                    }

                    int scheduleKey = RefreshScheduleAlgorithm.FindTaskScheduleKey(e.FullPath);
                    if (scheduleKey != -1)
                    {
                        // A deleted file that no entry points to leaves the dictionary untouched.
                        ReadWriteTaskSchedules.DeleteInGlobalDictionaryUsingLock(scheduleKey);
                    }

                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Schedule has been deleted.");
                }
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
        }

        private static void OnScheduleFileCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.FullPath))
                {
                    // This is logged before the configuration-file check, so created configuration
                    // files appear in the log too.
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Watcher file created event:: " + e.FullPath);
                    if (Routines.IsConfigurationFile(e.FullPath))
                        return;

                    if (!ReadWriteTaskSchedules.WaitTillFileIsInUse(e.FullPath))
                    {
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Wait time for file exceeded! Aborting Task Schedule update (Scheduler Directory event)!");
                        return;
                    }

                    int scheduleKey = RefreshScheduleAlgorithm.FindTaskScheduleKey(e.FullPath);
                    // A file that is already mapped to a key is not added a second time, for
                    // instance when a creation event arrives for a file that is already loaded.
                    if (scheduleKey >= 0)
                        return;

                    // The key is the largest key plus one, so keys stay unique after deletions;
                    // for keys 0, 1 and 4 the new key is 5, and an empty dictionary starts at 0.
                    // It is made under the dictionary lock, so handlers running at the same time
                    // cannot pick the same key; the file is read before the lock is taken.
                    TaskStructure.TaskSchedules createdSchedules = ReadWriteTaskSchedules.DeserializeTaskSchedulesFromXML(e.FullPath);
                    lock (Routines.TaskSchedulesDictionary)
                    {
                        int newKey = 0;
                        if (Routines.TaskSchedulesDictionary.Count > 0)
                            newKey = Routines.TaskSchedulesDictionary.Keys.Max() + 1;
                        ReadWriteTaskSchedules.AddInGlobalDictionaryUsingLock(newKey, createdSchedules);
                    }
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "New schedule has been added.");
                }
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
        }

        /// <summary>
        /// Re-reads the XML file behind an existing entry and replaces that entry's schedules. It
        /// returns true only when the lookup, the read and the update all succeed. A key that is no
        /// longer in the dictionary throws in the indexer; this is logged and gives false.
        /// </summary>
        private static bool RefreshSchedulesAtKey(int key)
        {
            bool isRefreshed = false;
            try
            {
                string scheduleXMLFilePath = Routines.TaskSchedulesDictionary[key].GetScheduleXMLFilePath();
                ReadWriteTaskSchedules.UpdateInGlobalDictionaryUsingLock(key, ReadWriteTaskSchedules.DeserializeTaskSchedulesFromXML(scheduleXMLFilePath));
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Successfully updated schedules.");
                isRefreshed = true;
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
            return isRefreshed;
        }

        /// <summary>
        /// Scans the dictionary for the entry whose schedule file path equals the given path once
        /// both are lower-cased, and returns the first matching key. It returns -1 for a null or
        /// empty dictionary or when nothing matches. For example, with one entry at key 3 whose
        /// path ends in Daily.xml, the same path ending in DAILY.XML gives 3.
        /// </summary>
        public static int FindTaskScheduleKey(string changedFilePath)
        {
            int scheduleKey = -1;
            try
            {
                if (Routines.TaskSchedulesDictionary != null && Routines.TaskSchedulesDictionary.Count > 0)
                {
                    // A copy is enumerated, as other handlers change the dictionary meanwhile.
                    foreach (KeyValuePair<int, TaskStructure.TaskSchedules> item in Routines.TaskSchedulesDictionary.ToArray())
                    {
                        try
                        {
                            // Entries with no schedules are skipped rather than compared.
                            if (item.Value == null)
                            {
                                continue;
                            }
                            if (item.Value.GetScheduleXMLFilePath().ToLower() == changedFilePath.ToLower())
                            {
                                scheduleKey = item.Key;
                                break;
                            }
                        }
                        catch (Exception exception)
                        {
                            // Each entry has its own catch, so an entry whose path cannot be read
                            // is logged and the scan goes on to the next one.
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
            return scheduleKey;
        }

        /// <summary>
        /// Undoes WatchScheduleDirectory. Handlers are detached first so no new event reaches them,
        /// then events are switched off, and after a 50 ms pause the watcher is disposed. Clearing
        /// the field lets a later WatchScheduleDirectory build a new watcher. With no watcher the
        /// method does nothing and returns an empty string; otherwise it returns an empty string or
        /// the exception message.
        /// </summary>
        public static string StopScheduleDirectoryWatcher()
        {
            string errorMessage = string.Empty;
            try
            {
                if (RefreshScheduleAlgorithm.scheduleWatcher != null)
                {
                    RefreshScheduleAlgorithm.scheduleWatcher.Changed -= new FileSystemEventHandler(RefreshScheduleAlgorithm.OnScheduleFileChanged);
                    RefreshScheduleAlgorithm.scheduleWatcher.Created -= new FileSystemEventHandler(RefreshScheduleAlgorithm.OnScheduleFileCreated);
                    RefreshScheduleAlgorithm.scheduleWatcher.Deleted -= new FileSystemEventHandler(RefreshScheduleAlgorithm.OnScheduleFileDeleted);
                    RefreshScheduleAlgorithm.scheduleWatcher.EnableRaisingEvents = false;
                    Thread.Sleep(50);
                    RefreshScheduleAlgorithm.scheduleWatcher.Dispose();
                    RefreshScheduleAlgorithm.scheduleWatcher = null;
                }
            }
            catch (Exception exception)
            {
                errorMessage = exception.Message;
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
            return errorMessage;
        }
    }
}
