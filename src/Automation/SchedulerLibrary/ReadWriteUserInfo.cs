using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.InteropServices;
using Automation.SchedulerLibrary.Security;

namespace Automation.SchedulerLibrary
{
    public class ReadWriteUserInfo
    {
        /// <summary>
        /// The same key name is passed to both EncryptString and DecryptString, so the two
        /// directions must agree on it for stored passwords to read back.
        /// </summary>
        internal const String PasswordEncryptionKeyName = "SchedulePasswordEncryptionKey";
        /// <summary>
        /// Shared by every caller in the process; it holds the password in plain text, while the
        /// users file receives only the encrypted form.
        /// </summary>
        static TaskStructure.Users currentUserInfo = new TaskStructure.Users();

        #region User
        /// <summary>
        ///     Verifies the login credentials of a local or domain user, Calls LogonUser API
        /// </summary>
        /// <param name="pszUsername">Name of the user whose credentials are to be validated.</param>
        /// <param name="pszDomain">Name of the domain or server whose account database contains the pszUsername account.</param>
        /// <param name="pszPassword">Password for user</param>
        /// <param name="dwLogonType">Defines the logon type.</param>
        /// <param name="dwLogonProvider">Defines the logon provider</param>
        /// <param name="phToken">Defines Logon token, If the function succeeds, receives a handle to a primary or impersonation token that represents the logon user (pointer)</param>
        /// <returns>Returns TRUE on success, FALSE on failure</returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(string pszUsername, string pszDomain, string pszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        /// <summary>
        /// Nothing is written when the path is null or empty or the list is null or empty, and no
        /// backup is made in those cases.
        /// </summary>
        public static void SerializeUserDetails(string filePath, List<TaskStructure.Users> userInfo)
        {
            Boolean dataSaved = false;
            Boolean fileMarked = false;
            try
            {
                // When the wait reports failure, the method returns without writing, marking the
                // path or making a backup.
                if (!ReadWriteTaskSchedules.WaitTillFileIsInUse(filePath))
                {
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, " File in use: " + filePath);
                    return;
                }
                // Registering the path here makes other callers of WaitTillFileIsInUse wait. The
                // finally block removes it again, and only when this call registered it.
                ReadWriteTaskSchedules.FilesBeingDeserialized.Add(filePath);
                fileMarked = true;

                FileStream fs = null;
                if (!String.IsNullOrEmpty(filePath) && userInfo != null && userInfo.Count > 0)
                {
                    if (Routines.IsFileAccessible(filePath, ref fs, Routines.FileAccessRights.ExclusiveWrite))
                    {
                        try
                        {
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "Task schedule file got opened: " + filePath);

                            //Encrypt the passwords before sending to serialization
                            EncryptPasswords(userInfo);
                            XmlSerializer userDetailsSerializer = new XmlSerializer(typeof(List<TaskStructure.Users>));

                            if (fs != null && userInfo != null)
                            {
                                userDetailsSerializer.Serialize(fs, userInfo);
                                // Set only after Serialize returns, so a serialization exception
                                // skips the backup in the finally block.
                                dataSaved = true;
                            }
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "Task schedule file got serialized: " + filePath);
                        }
                        catch (Exception serializationGeneralException)
                        {
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, serializationGeneralException.Message);
                        }
                        finally
                        {
                            // The stream is closed before the outer finally runs, so the backup
                            // below reads a closed, complete file.
                            if (fs != null)
                                fs.Close();
                        }
                    }
                }
                else
                {
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "File path/ User info is empty");
                }
            }
            catch (Exception serializationGeneralException)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, serializationGeneralException.Message);
            }
            finally
            {
                if (fileMarked)
                    ReadWriteTaskSchedules.FilesBeingDeserialized.Remove(filePath);
                // The backup runs after the path has been removed from FilesBeingDeserialized, so
                // it is not covered by that marker.
                if (dataSaved)
                {
                    Backup backer = new Backup();
                    backer.CreateBackupFromFile(filePath, Backup.FileType.Users);
                }
            }
        }

        /// <summary>
        /// Returns null when the wait fails, the path is empty, the file cannot be opened
        /// exclusively, the XML cannot be parsed, or decryption fails; otherwise the records come
        /// back with decrypted passwords.
        /// </summary>
        public static List<TaskStructure.Users> DeserializeUserDetails(string filePath)
        {
            List<TaskStructure.Users> userInfoList = null;
            Boolean fileMarked = false;
            try
            {
                if (!ReadWriteTaskSchedules.WaitTillFileIsInUse(filePath))
                {
                    Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, " File in use: " + filePath);
                    return null;
                }
                ReadWriteTaskSchedules.FilesBeingDeserialized.Add(filePath);
                fileMarked = true;

                FileStream fs = null;
                if (!String.IsNullOrEmpty(filePath))
                {
                    if (Routines.IsFileAccessible(filePath, ref fs, Routines.FileAccessRights.ExclusiveRead))
                    {
                        try
                        {
                            if (fs != null)
                            {
                                XmlSerializer userInfoListSerializer = new XmlSerializer(typeof(List<TaskStructure.Users>));
                                // The "as" cast gives null rather than throwing when the root
                                // element does not produce a list of users.
                                userInfoList = userInfoListSerializer.Deserialize(fs) as List<TaskStructure.Users>;
                            }
                        }
                        catch (Exception serializationGeneralException)
                        {
                            Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, serializationGeneralException.Message);
                        }
                        finally
                        {
                            if (fs != null)
                                fs.Close();
                        }
                    }

                    // A file holding an empty list also ends as null, because DecryptPasswords
                    // returns null for an empty input list.
                    if (userInfoList != null)
                    {
                        // Decryption runs after the stream is closed but while the path is still
                        // registered, and it changes the deserialized objects in place.
                        userInfoList = DecryptPasswords(userInfoList);
                    }
                }
            }
            catch (Exception serializationGeneralException)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, serializationGeneralException.Message);
            }
            finally
            {
                if (fileMarked)
                    ReadWriteTaskSchedules.FilesBeingDeserialized.Remove(filePath);
            }

            return userInfoList;
        }

        /// <summary>
        /// Matches the current user by username and domain, updates a stored password that differs,
        /// and otherwise appends the user with a fresh id; either way currentUserInfo.UserID is set
        /// from the file.
        /// </summary>
        public static void CheckAndUpdateUserInfo()
        {
            try
            {
                List<TaskStructure.Users> userInfoList = DeserializeUserDetails(Routines.UserXmlPath);
                Boolean userInfoSaved = false;

                if (userInfoList != null && userInfoList.Count > 0)
                {
                    for (int counter = 0; counter < userInfoList.Count; counter++)
                    {
                        // This is an ordinal, case-sensitive comparison: SetUserInfo lowercases
                        // usernames but not domains, so "CORP" and "corp" count as different users
                        // and would produce a second record.
                        if (userInfoList[counter].Username == currentUserInfo.Username && userInfoList[counter].DomainName == currentUserInfo.DomainName)
                        {
                            // The stored password has already been decrypted, so plain texts are
                            // compared; a blank current password never overwrites the stored one.
                            if (!String.IsNullOrEmpty(currentUserInfo.Password) && userInfoList[counter].Password != currentUserInfo.Password)
                            {
                                userInfoList[counter].Password = currentUserInfo.Password;
                                // After this save the list holds encrypted passwords; only the
                                // username is read from it afterwards.
                                SerializeUserDetails(Routines.UserXmlPath, userInfoList);
                                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "Changed password - " + userInfoList[counter].Username);
                            }

                            currentUserInfo.UserID = userInfoList[counter].UserID;
                            // Marks that the user was found, even when no write was needed because
                            // the password was unchanged.
                            userInfoSaved = true;
                            break;
                        }
                    }
                }
                else
                {
                    // A file with content that could not be read (busy, corrupt, or a password that
                    // fails to decrypt) is left as it is, and the current user has no id. Only a
                    // missing or empty file starts a new list, with the current user as id 1.
                    if (File.Exists(Routines.UserXmlPath) && new FileInfo(Routines.UserXmlPath).Length > 0)
                    {
                        currentUserInfo.UserID = 0;
                        return;
                    }
                    userInfoList = new List<TaskStructure.Users>();
                }

                if (!userInfoSaved)
                {
                    // Ids come from the highest existing id plus one, so with stored ids 1, 2 and
                    // 5 the new user gets 6; an empty list gives 1.
                    int userID = 1;
                    if (userInfoList.Count > 0)
                    {
                        userID = userInfoList.Max(e => e.UserID);
                        userID++;
                    }
                    currentUserInfo.UserID = userID;
                    // A copy of currentUserInfo is added, as the save encrypts the listed
                    // passwords in place.
                    userInfoList.Add(new TaskStructure.Users { Username = currentUserInfo.Username, DomainName = currentUserInfo.DomainName, Password = currentUserInfo.Password, UserID = userID });
                    SerializeUserDetails(Routines.UserXmlPath, userInfoList);
                }
            }
            catch (Exception userInfoException)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, userInfoException.Message);
            }
        }

        /// <summary>
        /// Sets the Task user information
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool SetUserInfo(string username, string password)
        {
            // A null username throws here; the empty catch below turns that, like any other
            // exception, into a false result.
            try
            {
                string domainName;
                // Only the first backslash splits the name: "CORP\Alice" gives domain "CORP" and
                // username "Alice", which is then lowercased to "alice".
                int userNameIndex = username.IndexOf('\\');

                if (userNameIndex >= 0)
                {
                    domainName = username.Substring(0, userNameIndex);
                    username = username.Substring(userNameIndex + 1);
                }
                else
                {
                    // Without a backslash the domain of the account running this process is used.
                    domainName = Environment.UserDomainName;
                }
                username = username.ToLower();

                // True is returned only on this branch, when a non-empty password passes
                // LogonUser; a failed check leaves currentUserInfo unchanged.
                if (!String.IsNullOrEmpty(password))
                {
                    if (VerifyWindowsLoginCredentials(username, password, domainName))
                    {
                        currentUserInfo.DomainName = domainName;
                        currentUserInfo.Username = username;
                        currentUserInfo.Password = password;
                        CheckAndUpdateUserInfo();
                        return true;
                    }
                }
                else
                {
                    // Only the name parts change here; UserID stays whatever the previous
                    // successful call set, and the method returns false.
                    currentUserInfo.DomainName = domainName;
                    currentUserInfo.Username = username;
                    //For persisting the logged-in user, we should not reset the password to blank, because if some client/service 
                    //calls this function with blank password (in login flow), the previous login password will be made blank.
                }
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Verifies the user with provided windows login credentials
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="domainName"></param>
        /// <returns></returns>
        public static Boolean VerifyWindowsLoginCredentials(string username, string password, string domainName)
        {
            bool verified = false;

            IntPtr tokenHandle = new IntPtr(0);
            // Any exception from the native call, such as a failed DLL load, leaves verified
            // false.
            try
            {
                // Logon type 2 is an interactive logon and 3 a network logon, with 0 selecting the
                // default provider; the network type is tried only when the interactive one fails.
                verified = LogonUser(username, domainName, password, 2, 0, ref tokenHandle);
                if (!verified)
                    verified = LogonUser(username, domainName, password, 3, 0, ref tokenHandle);
            }
            catch
            { }

            return verified;
        }

        /// <summary>
        /// Gets Task user informations like username, password and domain for given userId
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static TaskStructure.Users GetUserInfo(int userID)
        {
            // Each call rereads and decrypts the whole file; the result is null when the file
            // cannot be read or no record has the id.
            TaskStructure.Users curUserInfo = null;
            List<TaskStructure.Users> userInfoList;

            try
            {
                userInfoList = DeserializeUserDetails(Routines.UserXmlPath);
                if (userInfoList != null && userInfoList.Count > 0)
                {
                    // FirstOrDefault returns the first record with that id, so if ids were
                    // duplicated the later ones are never returned.
                    curUserInfo = userInfoList.Where(curUsrInf => curUsrInf.UserID == userID).FirstOrDefault();

                    // The log line names the user but not the password.
                    if (curUserInfo != null)
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "Returning user credentials - " + curUserInfo.Username + " for requested user id - " + userID);
                }
            }
            catch (Exception getUserInfoException)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, getUserInfoException.Message);
            }

            return curUserInfo;
        }

        /// <summary>
        /// Gets the currently logged in Task user ID
        /// </summary>
        /// <returns></returns>
        public static int GetUserID()
        {
            // This value is 0 until SetUserInfo has succeeded with a password in this process, and
            // while the users file cannot be read.
            return currentUserInfo.UserID;
        }
        #endregion

        #region Encrypt/ Decrypt task passwords
        /// <summary>
        /// Replaces each Password in place with its encrypted form; the list itself is not copied.
        /// </summary>
        static internal void EncryptPasswords(List<TaskStructure.Users> userInfoList)
        {
            try
            {
                // A null or empty list is left as it is without creating SecurityMethods.
                if (userInfoList != null && userInfoList.Count > 0)
                {
                    SecurityMethods securityMethods = new SecurityMethods();
                    // If one encryption throws, the loop stops and the error is logged, so entries
                    // after it keep the value they had.
                    foreach (TaskStructure.Users u in userInfoList)
                    {
                        u.Password = securityMethods.EncryptString(u.Password, PasswordEncryptionKeyName);
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "Encrypted user password");
                    }
                }
            }
            catch (Exception encryptionException)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, encryptionException.Message);
            }
        }

        /// <summary>
        /// Decrypts each Password in place and returns a new list holding the same objects.
        /// </summary>
        static internal List<TaskStructure.Users> DecryptPasswords(List<TaskStructure.Users> userInfoList)
        {
            List<TaskStructure.Users> decryptedUserInfoList = null;

            try
            {
                // A null or empty input gives null, not an empty list; DeserializeUserDetails
                // passes that null on to its callers.
                if (userInfoList != null && userInfoList.Count > 0)
                {
                    SecurityMethods securityMethods = new SecurityMethods();
                    decryptedUserInfoList = new List<TaskStructure.Users>();
                    foreach (TaskStructure.Users u in userInfoList)
                    {
                        // One password that fails to decrypt throws, so the whole result becomes
                        // null even though earlier entries were already changed.
                        u.Password = securityMethods.DecryptString(u.Password, PasswordEncryptionKeyName);
                        decryptedUserInfoList.Add(u);
                        Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.DEBUG, new System.Diagnostics.StackFrame().GetMethod().Name, "Decrypted user password");
                    }
                }
            }
            catch (Exception decryptionException)
            {
                Logger.Write(SchedulerModules.EventWatcher_DLL, SchedulerLogTypes.FATAL, new System.Diagnostics.StackFrame().GetMethod().Name, decryptionException.Message);
            }

            // Null here tells callers such as CheckAndUpdateUserInfo that the file could not be
            // used, which there leaves a non-empty file untouched.
            return decryptedUserInfoList;
        }
        #endregion
    }
}
