/*
 * Checks the library's Windows calls: the console user, the idle time worked out from the last
 * input, and the registry entries it writes and removes. Each registry test uses a value name that
 * is unique to that test instance, and it removes the value again, so runs don't see each other's
 * entries. The class derives from LibraryTest, so these tests run one at a time with their own
 * PUBLIC folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Automation.SchedulerLibrary.ServiceCode;
using Microsoft.Win32;
using Xunit;

namespace SchedulerLibrary.Tests
{
    /// <summary>
    /// The Windows calls, answered on this host by the stand-ins in stubs/.
    /// </summary>
    public class HostTests : LibraryTest
    {
        private const string RunOnceKey = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own 32-hex-digit
        /// suffix.
        /// </summary>
        private readonly string valueName = "SchedulerLibraryTests" + Guid.NewGuid().ToString("N");

        [Fact]
        public void GetUsername_GivesTheConsoleUser()
        {
            Assert.Equal(Environment.UserName, LoggedUser.GetUsername());
        }

        [Fact]
        public void GetIdleMinutes_CountsFromTheLastInput()
        {
            Directory.CreateDirectory(PublicFolder);
            string inputFile = Path.Combine(PublicFolder, "input");
            File.WriteAllText(inputFile, "");
            // 330 s back is 5.5 minutes, so the expected 5 shows that whole minutes are counted
            // and the rest is dropped.
            File.SetLastWriteTime(inputFile, DateTime.Now.AddSeconds(-330));

            // LASTINPUT_FILE tells the idle calls which file's write time to treat as the last
            // input.
            Environment.SetEnvironmentVariable("LASTINPUT_FILE", inputFile);
            try
            {
                Assert.Equal(5u, Windows_API.Windows_API.GetIdleMinutes());
                // 3690 s is 61.5 minutes, which gives 61.
                File.SetLastWriteTime(inputFile, DateTime.Now.AddSeconds(-3690));
                Assert.Equal(61u, Windows_API.Windows_API.GetIdleMinutes());
            }
            finally
            {
                // Cleared in finally, so no later test finds the variable still set.
                Environment.SetEnvironmentVariable("LASTINPUT_FILE", null);
            }
            // Once the variable is gone, GetLastInputTime reports -1.
            Assert.Equal(-1, Windows_API.Windows_API.GetLastInputTime());
        }

        [Fact]
        public void CreateRegistryKey_WritesARunOnceEntryThatRemoveRegistryKeyTakesAway()
        {
            // With these flags the entry goes into the current user's RunOnce key, and its data is
            // the given path followed by " /installed". Removal takes the same flags.
            ReadWriteRegistry.CreateRegistryKey(valueName, "/opt/tasks/start", false, true);
            Assert.Equal("/opt/tasks/start /installed", Registry.CurrentUser.OpenSubKey(RunOnceKey).GetValue(valueName));

            ReadWriteRegistry.RemoveRegistryKey(valueName, false, true);
            Assert.Null(Registry.CurrentUser.OpenSubKey(RunOnceKey).GetValue(valueName));
        }

        [Fact]
        public void CreateRegistryValue_WritesAPlainValueThatRemoveRegistryValueTakesAway()
        {
            string keyLocation = @"Software\SchedulerLibraryTests";

            ReadWriteRegistry.CreateRegistryValue(keyLocation, valueName, "data");
            Assert.Equal("data", Registry.CurrentUser.OpenSubKey(keyLocation).GetValue(valueName));

            ReadWriteRegistry.RemoveRegistryValue(keyLocation, valueName);
            Assert.Null(Registry.CurrentUser.OpenSubKey(keyLocation).GetValue(valueName));
        }

        [Fact]
        public void CreateRegistryKeyForStartupApp_PointsAMachineRunEntryBesideTheService()
        {
            // The test process stands in as the service, so the folder of its main module is
            // known.
            Process service = Process.GetCurrentProcess();

            // The entry is written under the local machine's Run key. It points, in quotes, to
            // starter.exe beside the named process's module, followed by " /error", and the value
            // name is also kept in RegistryKeyName.
            ReadWriteRegistry.CreateRegistryKeyForStartupApp(service.ProcessName, valueName, "starter.exe");
            try
            {
                string expected = "\"" + Path.Combine(Path.GetDirectoryName(service.MainModule.FileName), "starter.exe") + "\" /error";
                Assert.Equal(expected, Registry.LocalMachine.OpenSubKey(ReadWriteRegistry.REG_RUN).GetValue(valueName));
                Assert.Equal(valueName, ReadWriteRegistry.RegistryKeyName);
            }
            finally
            {
                // The machine entry is removed in finally, so a failed assert does not leave it
                // behind.
                ReadWriteRegistry.RemoveRegistryKey(valueName, true, false);
            }
        }
    }
}
