/*
 * Checks how the library starts up and how its settings work. One test covers a first start, which
 * creates the folder and the default settings, and another covers a second start that loads the
 * schedule files already on disk. Others check how settings are written and read, which names are
 * refused, and how enum names are shown. Each test calls Start, which asserts an empty error text
 * and then stops the folder watcher, so files deleted here are not written again.
 */
using System.IO;
using System.Linq;
using Automation.SchedulerLibrary;
using Xunit;

namespace SchedulerLibrary.Tests
{
    public class LibraryStartTests : LibraryTest
    {
        [Fact]
        public void InitializeLibrary_OnAFirstStart_CreatesTheFolderAndDefaultSettings()
        {
            // PUBLIC points at an empty folder, so this is a first start.
            Start(Routines.ApplicationSourceType.Service);

            Assert.True(Directory.Exists(SchedulesFolder));
            Assert.Equal(Path.Combine(SchedulesFolder, "Settings.xml"), Routines.SettingXmlPath);
            Assert.True(File.Exists(Routines.SettingXmlPath));
            // The last argument is the default, which is returned when the key is missing. Here
            // the value comes from the default settings file.
            Assert.Equal("true", ConfigSettings.GetValue(SchedulerComponents.SchedulerService, "Plugins", "EnableMediaManager", "false"));
            Assert.Equal("120000", ConfigSettings.GetValue(SchedulerComponents.EventWatcher_DLL, "DaltetraDirectoryWatcher", "WatchDuration", ""));
            Assert.Empty(Routines.TaskSchedulesDictionary);

            // CreateDefaultSettings writes the defaults to another path and returns "" on success.
            // It leaves the loaded settings as they are: EnableMediaManager stays "false" even
            // though the new file holds "true".
            string otherSettings = Path.Combine(PublicFolder, "Other.xml");
            ConfigSettings.SetValue(SchedulerComponents.SchedulerService, "Plugins", "EnableMediaManager", "false");
            Assert.Equal("", ConfigSettings.CreateDefaultSettings(otherSettings));
            Assert.Equal("false", ConfigSettings.GetValue(SchedulerComponents.SchedulerService, "Plugins", "EnableMediaManager", ""));
            // Element names are written in lower case.
            Assert.Contains("<enablemediamanager>true</enablemediamanager>", File.ReadAllText(otherSettings));
        }

        [Fact]
        public void InitializeLibrary_LoadsTheScheduleFilesAlreadyThere()
        {
            Start(Routines.ApplicationSourceType.Service);
            ReadWriteTaskSchedules.AddUpdateSchedule(TaskPath("a.atmx"), DateTimeSchedule("daily", "a.atmx", Daily(System.DateTime.Today)));
            // Clearing the dictionary makes the second Start rebuild it from the files in the
            // folder.
            Routines.TaskSchedulesDictionary = null;

            Start(Routines.ApplicationSourceType.Service);

            TaskStructure.TaskSchedules loaded = Assert.Single(Routines.TaskSchedulesDictionary).Value;
            // A task path maps to a file under the current user's lower-cased name and the
            // product.
            Assert.Equal(ScheduleFile(User, "a.atmx"), loaded.GetScheduleXMLFilePath());
            Assert.Equal("daily", ((TaskStructure.ScheduleInfo)Assert.Single(loaded._schedules)).Name);

            // With both files gone, GetAllSchedulesInList reads from disk again: it returns an
            // empty list and empties the dictionary.
            File.Delete(loaded.GetScheduleXMLFilePath());
            File.Delete(Routines.SettingXmlPath);
            Assert.Equal("", ScheduleRetrievalMethods.GetAllSchedulesInList());
            Assert.Empty(Routines.TaskSchedulesDictionary);
        }

        [Fact]
        public void SetValue_GetValue_RoundTripANestedSection()
        {
            Start(Routines.ApplicationSourceType.Service);

            // A backslash in the section nests one element inside another. An empty return means
            // success.
            Assert.Equal("", ConfigSettings.SetValue(SchedulerComponents.SchedulerService, @"Outer\Inner", "Key1", "value"));

            // Lookups ignore case. A section under a different component's root is not found, so
            // the default is returned.
            Assert.Equal("value", ConfigSettings.GetValue(SchedulerComponents.SchedulerService, @"outer\INNER", "key1", "default"));
            Assert.Equal("default", ConfigSettings.GetValue(SchedulerComponents.EventWatcher_DLL, @"Outer\Inner", "Key1", "default"));
            Assert.Contains("<inner>", File.ReadAllText(Routines.SettingXmlPath));
        }

        [Fact]
        public void SetValue_GetValue_RefuseNamesThatAreNotXmlElements()
        {
            Start(Routines.ApplicationSourceType.Service);

            // Each refusal names the part that was bad: "1st" starts with a digit, and a key may
            // not contain a backslash.
            Assert.Equal("Invalid section value", ConfigSettings.SetValue(SchedulerComponents.SchedulerService, "1st", "Key", "v"));
            Assert.Equal("Invalid key value", ConfigSettings.SetValue(SchedulerComponents.SchedulerService, "Section", @"A\B", "v"));
            // GetValue gives back the default for these names instead of failing.
            Assert.Equal("d", ConfigSettings.GetValue(SchedulerComponents.SchedulerService, " ", "Key", "d"));
            Assert.Equal("d", ConfigSettings.GetValue(SchedulerComponents.SchedulerService, "Section", "a-b", "d"));
        }

        [Fact]
        public void ParseEnum_TurnsUnderscoresIntoSpaces()
        {
            // The members come back in the order they are declared, with underscores shown as
            // spaces.
            EnumWithName<SchedulerModules>[] names = EnumWithName<SchedulerModules>.ParseEnum();

            Assert.Equal(new[] { "EventWatcher DLL", "SchedulerService" }, names.Select(n => n.Name));
            Assert.Equal(SchedulerModules.EventWatcher_DLL, names[0].Value);
        }
    }
}
