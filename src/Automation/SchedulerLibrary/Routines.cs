/*
 * Holds the scheduler library's shared static state and its path, date and file helpers.
 * InitializeLibrary must run first, because it sets BaseProductName, ApplicationSource,
 * SettingXmlPath and UserXmlPath, which the other members read. Schedule files sit under the
 * common documents schedules folder as <user>\<product>\…. GetScheduleXMLFilePath builds such
 * paths, and GetUsernameAndProductNameFromXMLFilePath and IsTaskScheduleForCurrentUserAndProduct
 * parse them back. The file helpers retry opening or deleting a file with short sleeps. Most
 * failures are caught, logged and returned as strings or false rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using AppConstants;

namespace Automation.SchedulerLibrary
{
    public class Routines
    {
        /// <summary>
        /// Stored dates and times use these fixed patterns and are read with SchCultureInfo (the
        /// invariant culture), so they parse the same way on any regional settings.
        /// </summary>
        public const string SchDateFormat = "MM/dd/yyyy";
        public const string SchTimeFormat = "HH:mm:ss";
        public const string SchDateTimeFormat = SchDateFormat + " " + SchTimeFormat;
        public const string BaseProductAutomationAnywhere = "Automation Anywhere";
        public const string BaseProductTestingAnywhere = "Testing Anywhere";
        /// <summary>
        /// StartDateTime is stored in this form.
        /// </summary>
        public const string DateTimeScheduleTimeFormat = SchDateTimeFormat;
        public const string DateTimeFormat = SchDateTimeFormat;
        /// <summary>
        /// The first form is the one ConvertDateTimeStringToSystemFormat reads.
        /// </summary>
        public static readonly string[] DateFormats = { SchDateTimeFormat };

        public static Dictionary<int, TaskStructure.TaskSchedules> TaskSchedulesDictionary;
        /// <summary>
        /// Both paths stay empty until InitializeLibrary runs, and while they are empty
        /// IsConfigurationFile matches only an empty path.
        /// </summary>
        public static string UserXmlPath = "";
        public static string SettingXmlPath = "";
        public static CultureInfo SchCultureInfo = CultureInfo.InvariantCulture;
        /// <summary>
        /// IsThisCoreSchedulerInstance is true only while this equals
        /// BaseProductAutomationAnywhere. The path helpers below also use this value as the product
        /// folder name.
        /// </summary>
        public static string BaseProductName = BaseProductAutomationAnywhere;
        /// <summary>
        /// Only Service is ever tested for, so Client and ControlRoom both get the per-user
        /// filtering and the client log path.
        /// </summary>
        public static ApplicationSourceType ApplicationSource = ApplicationSourceType.Service;
        public static string ScheduledTaskDescription;
        public static string DeployedTaskDescription;
        /// <summary>
        /// When this is set, non-service instances also accept schedules filed under
        /// Constants.SystemUserName.
        /// </summary>
        public static bool IsFetchSystemSchedules = false;

        /// <summary>
        /// The shell function fills a caller-supplied buffer with a special folder's path. Being
        /// private, it is reachable only through GetCommonDocumentsFolderPath.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = false)]
        static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, [Out] System.Text.StringBuilder lpszPath);

        #region Initialize Library

        /// <summary>
        /// Must run before the other members. A failing step does not stop the method: it appends
        /// its message and a newline to the returned string, so an empty result means no step
        /// reported a problem. An exception that escapes a step is logged and appended, and it
        /// skips every later step.
        /// </summary>
        public static string InitializeLibrary(string baseProductName, ApplicationSourceType applicationSource)
        {
            string strError = string.Empty;
            string strMsg = string.Empty;

            try
            {
                #region Initialize the Properties

                BaseProductName = baseProductName;
                ApplicationSource = applicationSource;
                
                #region Get Automation Schedules Path and Create Default Settings
                
                string szSchedulePath = GetAutomationSchedulesDirectoryPath();

                #region Create Folder if Not Exists
                // If the folder cannot be created, the message is recorded and initialization
                // continues.
                if (!Directory.Exists(szSchedulePath))
                {
                    try
                    {
                        Directory.CreateDirectory(szSchedulePath);
                    }
                    catch (Exception err)
                    {
                        strMsg += err.Message + Environment.NewLine;
                    }
                }
                #endregion

                SettingXmlPath = Path.Combine(szSchedulePath, AppConstants.Constants.SettingsFile);
                
                // Create Default Settings
                ConfigSettings.CreateDefaultSettings(SettingXmlPath);
                #endregion

                #region Get Log File Path
                // The service writes to the shared service log. Any other source logs into the
                // schedules folder and first receives default user info: the lowercased Windows
                // user name and an empty string.
                if (ApplicationSource == ApplicationSourceType.Service)
                {
                    Logger.LogFilePath = Logger.ServiceLogFilePath;
                }
                else
                {
                    Logger.LogFilePath = Path.Combine(szSchedulePath, AppConstants.Constants.ClientLogFile);
                    // initialize user information with default values in-case something goes wrong.
                    ReadWriteUserInfo.SetUserInfo(Environment.UserName.ToLower(), string.Empty);
                }
                #endregion

                // Set User File Absolute Path
                UserXmlPath = Path.Combine(szSchedulePath, AppConstants.Constants.UsersFile);

                #endregion

                #region Get All Schedules in in Memory for Scheduler Service

                // Both XML paths are assigned before loading and watching start. Any code in those
                // steps that calls IsConfigurationFile therefore sees the real paths, not the
                // empty defaults.
                strError = ScheduleRetrievalMethods.GetAllSchedulesInList();
                if (!string.IsNullOrEmpty(strError)) strMsg += strError + Environment.NewLine;
                #endregion

                #region Watch Schedule Folder

                strError = RefreshScheduleAlgorithm.WatchScheduleDirectory(szSchedulePath);
                if (!string.IsNullOrEmpty(strError)) strMsg += strError + Environment.NewLine;
                #endregion
            }
            catch (Exception err)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, err.Message);
                strMsg += err.Message + Environment.NewLine;
            }

            return strMsg;
        }
        #endregion

        #region Get Automation Schedules Directory Path
        /// <summary>
        /// Returns &lt;common documents folder&gt;\&lt;AutomationSchedulesFolder&gt;. The settings,
        /// users, client log and schedule file paths in this class are all built under it.
        /// </summary>
        public static string GetAutomationSchedulesDirectoryPath()
        {
            return Path.Combine(GetCommonDocumentsFolderPath(), AppConstants.Constants.AutomationSchedulesFolder);
        }

        private static string GetCommonDocumentsFolderPath()
        {
            // CSIDL_COMMON_DOCUMENTS selects the all-users Documents folder, and dwFlags 0 asks
            // for its current path. The result is whatever text the call leaves in the
            // 500-character buffer.
            int CSIDL_COMMON_DOCUMENTS = 0x002e;
            StringBuilder szPath = new StringBuilder(500);
            SHGetFolderPath(IntPtr.Zero, CSIDL_COMMON_DOCUMENTS, IntPtr.Zero, 0, szPath);           

            return szPath.ToString();
        }
        #endregion

        #region Get Schedule XML File Path on Client

        /// <summary>
        /// Maps a task path containing &lt;product&gt;\Users\&lt;product&gt;\ to that user's
        /// schedule file. For example, with product Automation Anywhere, C:\X\Automation
        /// Anywhere\Users\Automation Anywhere\My Tasks\a.atmx and user bob give
        /// &lt;schedules&gt;\bob\Automation Anywhere\My Tasks\a.atmx with
        /// Constants.Schedule_FileExt appended. If the marker is missing or sits at index 0, the
        /// path is returned unchanged.
        /// </summary>
        public static string GetScheduleXMLFilePath(string username, string taskPathtoSchedule)
        {
            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Task Path on Exe = " + taskPathtoSchedule);
            string szFilePath = taskPathtoSchedule; 

            try
            {
                #region Get Share Path if Task is to be scheduled on Remote Machine

                string szProduct = BaseProductName;
                string szPathSplitter = szProduct + @"\Users\" + szProduct + @"\";
                int nPathSplitterIndex = taskPathtoSchedule.IndexOf(szPathSplitter);

                if (nPathSplitterIndex > 0)
                {
                    // The cut is made at the end of <product>\Users\, so the second product name
                    // survives and becomes the product segment that
                    // GetUsernameAndProductNameFromXMLFilePath reads back.
                    szFilePath = taskPathtoSchedule.Substring((nPathSplitterIndex + (szProduct + @"\Users\").Length));
                    // Joined with the same "\" that GetUsernameAndProductNameFromXMLFilePath
                    // splits on.
                    szFilePath = username + @"\" + szFilePath;
                    szFilePath = Path.Combine(GetAutomationSchedulesDirectoryPath(), szFilePath + Constants.Schedule_FileExt);
                }
                #endregion
            }
            catch (Exception err)
            {
                // A null task path throws at IndexOf, ends up here, and is returned as null.
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, err.Message);
            }

            return szFilePath;
        }
        #endregion

        #region Convert Date and Time String to Local Format

        /// <summary>
        /// Parses the stored string with the fixed Sch patterns, then rewrites it in the current
        /// culture's short date pattern, adding its long time pattern unless only the date is
        /// requested. Under a culture using dd.MM.yyyy and HH:mm:ss, for example, month and day
        /// swap places and the time stays as it is. Text that does not match leaves result at
        /// DateTime.MinValue, and that value is what gets formatted.
        /// </summary>
        public static string ConvertDateTimeStringToSystemFormat(string dateTime, bool isConvertDatePart = false)
        {
            string convertedDateTime = string.Empty;

            try
            {
                string datePartSystemFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;// Grab the date pattern (Example: MM/dd/yyyy)
                string timePartSystemFormat = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;// Grab the time pattern (Example: HH:mm:ss)
                string dateTimeSystemFormat = datePartSystemFormat + " " + timePartSystemFormat;// Grab the system date time pattern (Example: MM/dd/yyyy HH:mm:ss)
                DateTime result;        
                
                // The date-only branch expects input in SchDateFormat alone, so a full date-time
                // string fails this exact parse.
                if (isConvertDatePart)
                {
                    // Convert just the system date format
                    DateTime.TryParseExact(dateTime, Routines.SchDateFormat,
                          Routines.SchCultureInfo, DateTimeStyles.None, out result);
                    convertedDateTime = result.Date.ToString(datePartSystemFormat, CultureInfo.CurrentCulture); // This will take only the Date part
                }
                else
                {
                    // Combine Date and Time and convert to system date time format
                    DateTime.TryParseExact(dateTime, Routines.SchDateTimeFormat,
                          Routines.SchCultureInfo, DateTimeStyles.None, out result);                    
                    convertedDateTime = result.ToString(dateTimeSystemFormat, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception err)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, err.Message);
            }

            return convertedDateTime;
        }
        #endregion

        #region Get Account Name From XML File Path
        /// <summary>
        /// Reverses GetScheduleXMLFilePath. It drops the schedules folder and the separator after
        /// it, then takes the first segment as the user name and the second as the product. For
        /// example, &lt;schedules&gt;\bob\Automation Anywhere\My Tasks\a.atmx gives bob and
        /// Automation Anywhere. The settings file, the users file and paths without the
        /// case-sensitive folder prefix give empty strings. If the path has too few separators,
        /// Substring(0, -1) throws and the exception is logged, possibly after the user name has
        /// already been set.
        /// </summary>
        public static string GetUsernameAndProductNameFromXMLFilePath(string xmlFilePath, out string productName)
        {
            string username = string.Empty;
            productName = string.Empty;

            try
            {
                if (IsConfigurationFile(xmlFilePath)) return string.Empty;
                
                string schedulesPath = GetAutomationSchedulesDirectoryPath();
                
                if (xmlFilePath.StartsWith(schedulesPath))
                {
                    string temp = xmlFilePath.Substring(schedulesPath.Length + 1);
                    username = temp.Substring(0, temp.IndexOf(@"\"));
                    temp = temp.Substring(temp.IndexOf(@"\")+1);
                    productName = temp.Substring(0, temp.IndexOf(@"\"));
                                        
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, string.Format(@"complete string = {0}, username = {1}, product = {2}", xmlFilePath, username, productName));
                }
            }
            catch (Exception err)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, err.Message);
            }

            return username;
        }

        #endregion

        #region Verify Schedule File Path For Valid Username

        /// <summary>
        /// A client accepts only files whose user segment equals the Windows user name, ignoring
        /// case, and whose product segment equals BaseProductName exactly. Paths that fail to parse
        /// give an empty user name, which never equals the Windows user name.
        /// </summary>
        public static bool IsTaskScheduleForCurrentUserAndProduct(string xmlFilePath)
        {
            #region Comment
            // Check if this user schedule belongs to this Windows user
            // Since all the schedules xml files goes in the common schedules folder they have to be verified.
            // This check will look at the directory structure of xml file path, extract username from it, and see if it's current logged in username
            // If yes, then it will be further used to create the actual task.
            #endregion

            if (ApplicationSource == ApplicationSourceType.Service)
            {
                // For service no need to differentiate task by username
                return true;
            }

            string productName = string.Empty;
            string username = GetUsernameAndProductNameFromXMLFilePath(xmlFilePath, out productName);
            
            if(username.ToLower() == Environment.UserName.ToLower() && productName == BaseProductName)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "returning true");
                return true;
            }
            
            // Only the path's user segment is lowercased here, so the match needs
            // Constants.SystemUserName to be lowercase as well.
            if (IsFetchSystemSchedules &&
                username.ToLower() == Constants.SystemUserName && productName == BaseProductName)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Allowing system schedule");
                return true;
            }
            
            return false;
        }
        #endregion

        #region Check If File is Accessible

        public enum FileAccessRights
        {
            ExclusiveRead,
            ExclusiveWrite,
            ExclusiveReadWrite
        }

        /// <summary>
        /// Opens filePath in the chosen mode and, on success, leaves the open stream in fileStream
        /// for the caller to use and close. A missing file is instead created with CreateNew and
        /// reported as accessible, whatever mode was requested. An existing file gets up to 21
        /// attempts (count runs from 1 to 21 under count &lt;= 20), with a 100 ms pause after each
        /// failure.
        /// </summary>
        public static bool IsFileAccessible(string filePath, ref FileStream fileStream, FileAccessRights fileAccessRights)
        {
            bool isAccessible = false;
            int count = 0;
            string errorMessage = string.Empty;

            try
            {
                if(!File.Exists(filePath))
                {
                    // If another process creates the file between the existence check and this
                    // call, CreateNew throws, and the outer catch makes the method return false.
                    fileStream = new FileStream(filePath, FileMode.CreateNew);
                    return true;
                }

                #region Comment
                // Try while we can access file. We will try a few times, in our case 20;
                // Usually it gets accessible immediately but if there's some other process that is accessing it we have to wait for it to free
                #endregion
                do
                {
                    count++;
                    try
                    {
                        // Test Read Exclusively
                        try
                        {
                            if (fileAccessRights == FileAccessRights.ExclusiveRead)
                            {
                                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                                if (fileStream.CanRead) { isAccessible = true; }
                            }
                            else if (fileAccessRights == FileAccessRights.ExclusiveWrite)
                            {
                                // The write mode uses Create, so it empties the file before it is
                                // written and creates one that another process removed in the
                                // meantime.
                                fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                                if (fileStream.CanWrite) { isAccessible = true; }
                            }
                            else if (fileAccessRights == FileAccessRights.ExclusiveReadWrite)
                            {
                                // This mode uses Open, so unlike the write mode it keeps the
                                // file's content and fails if the file has vanished.
                                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
                                if (fileStream.CanRead && fileStream.CanWrite) { isAccessible = true; }
                            }
                        }
                        catch (Exception err)
                        {
                            // Each failed open is logged, so a file that stays locked can produce
                            // 21 entries before the final log line.
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, err.Message);
                        }

                        if (isAccessible) { break; }
                    }
                    catch (Exception err)
                    {
                        if (string.IsNullOrEmpty(errorMessage)) errorMessage = err.Message;
                    }

                    Thread.Sleep(100);

                } while (!isAccessible && count <= 20);

                // Close the file if inaccessible
                if (!isAccessible && fileStream != null)
                {
                    // A constructor that throws does not assign fileStream, so the stream closed
                    // here is whatever the variable last held, possibly the one passed in.
                    fileStream.Close();
                }
            }
            catch (Exception err)
            {
                errorMessage = err.Message;
            }

            if (!isAccessible)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, errorMessage);
            }

            return isAccessible;
        }

        /// <summary>
        /// Opens filePath through a StreamWriter, which creates the file or empties an existing
        /// one, and leaves the writer in textWriter for the caller to write to and close. A null or
        /// empty path returns false at once, skipping the failure log. Retries follow the same
        /// 21-attempt, 100 ms pattern, and the first constructor call that does not throw ends the
        /// loop.
        /// </summary>
        public static bool IsFileAccessible(string filePath, ref TextWriter textWriter)
        {
            bool isAccessible = false;
            int count = 0;
            string errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(filePath)) return false;

                #region Comment
                // Try while we can access file. We will try a few times, in our case 20;
                // Usually it gets accessible immediately but if there's some other process that is accessing it we have to wait for it to free
                #endregion
                do
                {
                    count++;
                    try
                    {
                        // Test File Access
                        try
                        {
                            textWriter = new StreamWriter(filePath);
                            if (textWriter != null)
                            {
                                isAccessible = true;
                                break;
                            }
                        }
                        catch (Exception err)
                        {
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, err.Message);
                        }
                    }
                    catch (Exception err)
                    {
                        if (string.IsNullOrEmpty(errorMessage)) errorMessage = err.Message;
                    }

                    Thread.Sleep(100);

                } while (!isAccessible && count <= 20);

                // Close the file if inaccessible
                if (!isAccessible && textWriter != null)
                {
                    textWriter.Close();
                }
            }
            catch (Exception err)
            {
                errorMessage = err.Message;
            }

            if (!isAccessible)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, errorMessage);
            }

            return isAccessible;
        }
        #endregion

        #region Delete File
        /// <summary>
        /// Tries up to 21 times. Each attempt waits 50 ms before checking that the file is gone,
        /// then 100 ms before the next try. Returns an empty string on success, otherwise the last
        /// error message. The early return for an empty or missing path also skips the backup
        /// clean-up below.
        /// </summary>
        public static string DeleteFile(string filePath)
        {
            bool isDeleted = false;
            int count = 0;
            string errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return errorMessage;

                do
                {
                    count++;

                    try
                    {
                        try
                        {
                            File.Delete(filePath);
                            Thread.Sleep(50);
                            if (!File.Exists(filePath))
                            {
                                isDeleted = true;
                                break;
                            }
                        }
                        catch (Exception err)
                        {
                            errorMessage = err.Message;
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, err.Message);
                        }
                    }
                    catch (Exception err)
                    {
                        errorMessage = err.Message;
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, err.Message);
                    }

                    Thread.Sleep(100);

                } while (!isDeleted && count <= 20);
            }
            catch (Exception err)
            {
                errorMessage = err.Message;
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, err.Message);
            }

            // A file removed by another process during the retries also counts as deleted. Its
            // backup is then removed, unless the file's own extension is the backup extension
            // (compared ignoring case).
            if (isDeleted || !File.Exists(filePath))
            {
                // Delete the backup if the file is not itself a backup file
                Backup backup = new Backup();

                if (Path.GetExtension(filePath).ToLower() != backup.BackupFileExt.ToLower())
                {
                    backup.DeleteBackupOfFile(filePath);
                }
                return string.Empty;
            }
            else
            {
                return errorMessage;
            }
        }

        #endregion

        #region IsConfigurationFile
        /// <summary>
        /// Compares the whole path against the users and settings files, ignoring case. A null
        /// argument throws NullReferenceException.
        /// </summary>
        public static bool IsConfigurationFile(string xmlFilePath)
        {
            if (xmlFilePath.ToLower() == Routines.UserXmlPath.ToLower()) return true;
            else if (xmlFilePath.ToLower() == Routines.SettingXmlPath.ToLower()) return true;
            else return false;
        }
        #endregion

        #region IsThisCoreSchedulerInstance
        /// <summary>
        /// Only the instance of the default base product writes run times, status, task moves and
        /// folder clean-up.
        /// </summary>
        public static bool IsThisCoreSchedulerInstance()
        {
            // The == comparison is ordinal and case-sensitive, so a product name that differs only
            // in case is not the core instance.
            return BaseProductName == BaseProductAutomationAnywhere;
        }
        #endregion

        #region ApplicationSourceType
        /// <summary>
        /// Members are numbered from 1, so the default value 0 matches none of them.
        /// </summary>
        public enum ApplicationSourceType
        {
            Service = 1,
            Client = 2,
            ControlRoom = 3
        }
        #endregion
    }
}
