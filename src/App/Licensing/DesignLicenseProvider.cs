/*
 * Implements a component licence provider that accepts a licensed type only when a text file named
 * after that type, in the folder of the type's assembly, starts with the key produced by
 * ComputeLicenseKey. GetLicense is the only entry point: it builds the key, reads the file, and
 * either wraps the key in a DesignLicense or reports failure by exception or null, depending on
 * the caller's flag. Private static helpers read values from the host machine and process: a
 * network interface address, the main executable path, the assembly name, the machine name, the
 * operating system string and the processor ID through WMI. All shared state is held in static
 * fields, so every instance of the provider sees the same values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Management;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Automation.SchedulerLibrary;

namespace App.Licensing
{
    [DesignTimeVisible(false)]
    internal partial class DesignLicenseProvider : LicenseProvider
    {
        private const double RandomScaleSigned = 4.656612873077393e-10;
        private const double RandomScaleUnsigned = 2.3283064365386963e-10;
        private const uint SeedA = 842502087u;
        private const uint SeedB = 3579807591u;
        private const uint SeedC = 273326509u;
        private const uint Bit30Mask = 1073741824u;
        private const uint SignBitMask = 2147483648u;
        private const uint StateReady = 1u;
        private const uint StateBusy = 2u;
        private const uint StateIdle = 1u;
        private const uint StateWaiting = 2u;
        private const uint StateDone = 3u;
        private const uint StateFailed = 4u;

        internal static object SyncRoot;
        internal static object ShutdownLock = new object();
        private static SortedList LicenseCache;
        private static SortedList LicenseKeys;
        private static bool IsLicenseChecked;
        private static bool IsInitialized;
        internal static byte[] PublicKeyBlob;
        private uint StateWordA;
        private uint StateWordB;
        private uint StateWordC;
        private uint StateWordD;
        private uint StateWordE;
        internal static byte[] EncryptedPayload;
        internal static byte[] SignatureBlob;
        internal static string ProductId;
        private static string ProductKey;
        internal static string ServerUrl;
        internal static string ClientToken;
        private static string CachedSerial;
        private static bool CachedSerialValid;
        private static string CachedHostName;
        private static bool CachedHostNameValid;
        private static string CachedUserName;
        private static bool CachedUserNameValid;
        private static string CachedMachineId;
        private static bool CachedMachineIdValid;
        private static string CachedLicenseText;
        private static bool CachedLicenseTextValid;
        private static string CachedExpiry;
        private static bool CachedExpiryValid;
        private static string CachedStatus;
        private static bool CachedStatusValid;

        [DllImport("User32.dll", EntryPoint = "EnableWindow")]
        internal static extern bool EnableWindow(IntPtr windowHandle, bool enable);

        [DllImport("Kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
        public static extern uint GetModuleFileName([In] IntPtr moduleHandle, [Out] StringBuilder fileName, [In] [MarshalAs(UnmanagedType.U4)] int size);

        [DllImport("Kernel32.dll", EntryPoint = "TerminateProcess", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool TerminateProcess(IntPtr processHandle, int exitCode);

        [DllImport("Kernel32.dll", EntryPoint = "GetCurrentProcess", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32", EntryPoint = "GetFileSize", SetLastError = true)]
        private static extern uint GetFileSize(uint fileHandle, IntPtr fileSizeHigh);

        [DllImport("kernel32", EntryPoint = "ReadFile", SetLastError = true)]
        private static extern uint ReadFile(uint fileHandle, byte[] buffer, uint bytesToRead, ref uint bytesRead, IntPtr overlapped);

        [DllImport("kernel32", EntryPoint = "CreateFile", SetLastError = true)]
        private static extern uint CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        /// <summary>
        /// This overload returns the handle as IntPtr, while the uint overload above matches
        /// ReadFile, WriteFile, GetFileSize and CloseHandle, which all take uint handles.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "CreateFile")]
        private static extern IntPtr CreateFile(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

        [DllImport("Kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
        private static extern bool WriteFile(uint fileHandle, byte[] buffer, uint bytesToWrite, ref uint bytesWritten, IntPtr overlapped);

        [DllImport("Kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle(uint handle);

        [DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Ansi)]
        internal static extern int GetAdaptersInfo(IntPtr adapterInfo, ref long bufferLength);

        /// <summary>
        /// The licence check: the first line of "&lt;type.FullName&gt;.lic" beside the licensed
        /// type's assembly must equal this machine's key.
        /// </summary>
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            // The key is computed again on every call, with every flag set to true, so two licence
            // checks on different machines or setups can expect different file contents.
            string key = ComputeLicenseKey(true, true, true, true, true, true);
            // For example, a type App.Widgets.Grid in an assembly at C:\App\App.dll gives the file
            // C:\App\App.Widgets.Grid.lic.
            string licenseFile = Path.Combine(Path.GetDirectoryName(type.Assembly.Location), type.FullName + ".lic");
            // File.Exists is checked first so that ReadLines is not called on a missing file.
            // ReadLines removes the line break, FirstOrDefault yields null for an empty file, and
            // == compares ordinally with case, so leading or trailing spaces on the line make the
            // match fail.
            if (File.Exists(licenseFile) && File.ReadLines(licenseFile).FirstOrDefault() == key)
                return new DesignLicense(key);

            // The two-argument LicenseException reads the instance's type, and Validate(Type)
            // passes no instance.
            if (allowExceptions)
                throw new LicenseException(type, instance, "No valid licence key for " + type.FullName + ".");
            // A null result tells the LicenseManager that no licence was granted, without
            // throwing.
            return null;
        }

        /// <summary>
        /// The returned licence carries the key that matched the file.
        /// </summary>
        private class DesignLicense : License
        {
            private readonly string licenseKey;

            public DesignLicense(string key)
            {
                licenseKey = key;
            }

            public override string LicenseKey
            {
                get { return licenseKey; }
            }

            /// <summary>
            /// Dispose is empty because the licence holds only a string.
            /// </summary>
            public override void Dispose()
            {
            }
        }

        #region Machine values of the licence key
        /// <summary>
        /// Physical address of the first network interface that is up and not the loopback.
        /// </summary>
        private static string GetMacAddress()
        {
            // The first interface, in the order the framework returns them, that is up and is not
            // the loopback is chosen, so which adapter wins depends on that order.
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            // PhysicalAddress.ToString gives the bytes as hex digits with no separators, and an
            // empty string when no interface qualifies.
            return adapter == null ? string.Empty : adapter.GetPhysicalAddress().ToString();
        }

        private static string GetPrimaryFileName()
        {
            // The path is the host process's main executable, not the path of this assembly.
            return Process.GetCurrentProcess().MainModule.FileName;
        }

        private static string GetAssemblyName()
        {
            // The result is only the simple name, with no version or culture, so it stays the same
            // across rebuilds that keep the name.
            return typeof(DesignLicenseProvider).Assembly.GetName().Name;
        }

        private static string GetMachineName()
        {
            return Environment.MachineName;
        }

        private static string GetOperatingSystem()
        {
            // The text holds the platform name and version, so it changes when the OS version that
            // .NET reports changes.
            return Environment.OSVersion.ToString();
        }

        /// <summary>
        /// Empty where WMI is missing.
        /// </summary>
        private static string GetProcessorId()
        {
            try
            {
                // Any failure while building or running the WMI query is caught below and leads to
                // the empty result.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
                {
                    // Only the first processor row is read. If the query yields no rows, the loop
                    // ends and the empty string below is returned, and a null property value
                    // becomes an empty string through Convert.ToString.
                    foreach (ManagementBaseObject processor in searcher.Get())
                        return Convert.ToString(processor["ProcessorId"]);
                }
            }
            catch (Exception err)
            {
                // The failure is logged under the name of the current method, taken from a new
                // stack frame, and execution then falls through to the empty result.
                Logger.Write(SchedulerModules.SchedulerService, SchedulerLogTypes.FATAL, new StackFrame().GetMethod().Name, err.Message);
            }
            return string.Empty;
        }
        #endregion
    }
}
