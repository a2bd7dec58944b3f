/*
 * Writes and removes string values under the Windows registry Run and RunOnce keys, and under any
 * current-user key, through Microsoft.Win32. CreateRegistryKeyForStartupApp finds the running
 * service process and builds the quoted path of a program in the same folder as its executable. It
 * passes that path to CreateRegistryKey for the local-machine Run key and records the value name
 * in RegistryKeyName. Each method logs and swallows its exceptions and returns nothing, so callers
 * cannot tell whether a write happened.
 */
using System;
using System.Diagnostics;
using System.IO;
using Automation.SchedulerLibrary;
using Microsoft.Win32;

namespace Automation.SchedulerLibrary.ServiceCode
{
    public class ReadWriteRegistry
    {
        /// <summary>
        /// These paths are relative to a hive, HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER;
        /// CreateRegistryKey and RemoveRegistryKey use the RunOnce path when isRunOnce is true.
        /// </summary>
        public const string REG_RUN = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string REG_RUNONCE = "Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce";
        public static string LogonSwitch = "LOGON_SWITCH";
        /// <summary>
        /// Holds the value name last recorded by CreateRegistryKeyForStartupApp; it stays empty
        /// until that method finds a running process.
        /// </summary>
        public static string RegistryKeyName = string.Empty;

        public ReadWriteRegistry()
        {
        }

        /// <summary>
        /// Opens the current-user key for writing, creating it when it is missing, then sets the
        /// named string value, replacing any existing value of that name.
        /// </summary>
        public static void CreateRegistryValue(string keyLocation, string valueName, string valueData)
        {
            try
            {
                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(keyLocation, true);
                if (registryKey == null)
                    registryKey = Registry.CurrentUser.CreateSubKey(keyLocation);
                if (registryKey != null)
                {
                    registryKey.SetValue(valueName, valueData);
                    registryKey.Close();
                }
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.SchedulerService, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
        }

        public static void RemoveRegistryValue(string keyLocation, string valueName)
        {
            try
            {
                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(keyLocation, true);
                if (registryKey != null)
                {
                    // Only a value that exists is deleted, so a missing name does not throw; a
                    // missing key does nothing.
                    if (registryKey.GetValue(valueName) != null)
                        registryKey.DeleteValue(valueName);
                    registryKey.Close();
                }
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.SchedulerService, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
        }

        /// <summary>
        /// Writes the value keyName under Run or RunOnce in the chosen hive, creating the key if it
        /// is absent. The data gets a switch appended according to the kind:
        /// "\"&lt;dir&gt;\\App.exe\"" becomes "\"&lt;dir&gt;\\App.exe\" /installed" under RunOnce
        /// and "\"&lt;dir&gt;\\App.exe\" /error" under Run.
        /// </summary>
        public static void CreateRegistryKey(string keyName, string keyValue, bool isLocalMachineKey, Boolean isRunOnce)
        {
            try
            {
                string keyPath = isRunOnce ? REG_RUNONCE : REG_RUN;
                RegistryKey registryKey;
                if (isLocalMachineKey)
                {
                    registryKey = Registry.LocalMachine.OpenSubKey(keyPath, true);
                    if (registryKey == null)
                        registryKey = Registry.LocalMachine.CreateSubKey(keyPath);
                }
                else
                {
                    registryKey = Registry.CurrentUser.OpenSubKey(keyPath, true);
                    if (registryKey == null)
                        registryKey = Registry.CurrentUser.CreateSubKey(keyPath);
                }

                if (registryKey != null)
                {
                    keyValue += isRunOnce ? " /installed" : " /error";

                    registryKey.SetValue(keyName, keyValue);
                    registryKey.Close();
                }
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.SchedulerService, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
        }

        /// <summary>
        /// Removes the value keyName from Run or RunOnce in the chosen hive, leaving an absent
        /// value or key as it is. The switch appended on write is in the data, not the name, so the
        /// same name removes it.
        /// </summary>
        public static void RemoveRegistryKey(string keyName, bool isLocalMachineKey, bool isRunOnce)
        {
            try
            {
                string keyRegName = isRunOnce ? REG_RUNONCE : REG_RUN;
                RegistryKey registryKey;
                if (isLocalMachineKey)
                    registryKey = Registry.LocalMachine.OpenSubKey(keyRegName, true);
                else
                    registryKey = Registry.CurrentUser.OpenSubKey(keyRegName, true);

                if (registryKey != null)
                {
                    if (registryKey.GetValue(keyName) != null)
                    {
                        registryKey.DeleteValue(keyName);
                    }
                    registryKey.Close();
                }
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.SchedulerService, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
        }

        public static void CreateRegistryKeyForStartupApp(string serviceExeName, string schedulerStartupKeyName, string schedulerStartupKeyValue)
        {
            try
            {
                string serviceexePath = string.Empty;
                // Only the first process with this name supplies the path; all of them are
                // disposed afterwards.
                Process[] Processes = Process.GetProcessesByName(serviceExeName);
                if (Processes != null && Processes.Length > 0)
                {
                    serviceexePath = Processes[0].MainModule.FileName;
                    Logger.Write(SchedulerModules.SchedulerService, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Windows Service Exe Path: " + Processes[0].MainModule.FileName);
                    foreach (Process process in Processes)
                        process.Dispose();
                }
                // If no process by that name is running, no registry value is written.
                if (!string.IsNullOrEmpty(serviceexePath))
                {
                    string keyName = schedulerStartupKeyName;
                    // The program path is quoted, as the switch follows it and the folder may
                    // hold spaces.
                    string keyValue = "\"" + System.IO.Path.Combine(System.IO.Path.GetDirectoryName(serviceexePath), schedulerStartupKeyValue) + "\"";
                    // This always targets the local-machine Run key, so " /error" is appended to
                    // the data.
                    CreateRegistryKey(keyName, keyValue, true, false);
                    // CreateRegistryKey returns no result, so this step runs whether or not the
                    // write took place. The quoted keyValue is never empty, which leaves keyName
                    // as the deciding check.
                    if (!string.IsNullOrEmpty(keyName) && !string.IsNullOrEmpty(keyValue))
                    {
                        RegistryKeyName = keyName;

                        Logger.Write(SchedulerModules.SchedulerService, SchedulerLogTypes.DEBUG, new StackFrame().GetMethod().Name, "Created new registry entry '" + keyName + "' Pointing to exe '" + keyValue + "'");
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Write(SchedulerModules.SchedulerService, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, exception.Message);
            }
        }
    }
}
