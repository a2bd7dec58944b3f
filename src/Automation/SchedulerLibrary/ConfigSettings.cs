using System;
using System.Configuration;
using System.IO;
using System.Xml;

namespace Automation.SchedulerLibrary
{
    /// <summary>
    /// Reads and writes one XML settings file at Routines.SettingXmlPath (CreateDefaultSettings
    /// writes the file it is given), with each value stored at configuration/root/section/key.
    /// </summary>
    public class ConfigSettings
    {
        /// <summary>
        /// Gets the value of a key in the configuration file
        /// </summary>
        /// <param name="section">Section Name</param>
        /// <param name="key">Key Name</param>
        /// <param name="defaultValue">Default value to be returned if the value does not exists</param>
        /// <returns>Value of the key in the configuration file</returns>
        public static string GetValue(SchedulerComponents root, string section, string key, string defaultValue)
        {
            // A section or key that fails validation names no stored value, so the caller gets
            // defaultValue.
            if (!IsValidString(section, true))
                return defaultValue;
            if (!IsValidString(key, false))
                return defaultValue;

            // Section and key are lowercased here and in SetValue, so lookups ignore case only
            // while both paths keep doing this.
            section = section.ToLower();
            key = key.ToLower();

            try
            {
                if (File.Exists(Routines.SettingXmlPath))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(Routines.SettingXmlPath);
                    // A backslash in the section becomes a nested element, so "A\B" reads
                    // configuration/root/a/b.
                    XmlNode xmlNode = xmlDoc.SelectSingleNode("configuration/" + root.ToString() + "/" + section.Replace('\\', '/') + "/" + key);
                    if (xmlNode != null)
                        return xmlNode.InnerText;

                    return defaultValue;
                }
            }
            catch { }
            return defaultValue;
        }

        /// <summary>
        /// Sets the value for a key in the configuration file
        /// </summary>
        /// <param name="section">Section Name</param>
        /// <param name="key">Key Name</param>
        /// <param name="value">The value of a key</param>
        /// <param name="settingXmlPath">Settings file to write, Routines.SettingXmlPath when not given</param>
        /// <returns>Null if success, else error - description</returns>
        public static string SetValue(SchedulerComponents root, string section, string key, string value, string settingXmlPath = null)
        {
            settingXmlPath = settingXmlPath ?? Routines.SettingXmlPath;
            if (!IsValidString(section, true))
                return "Invalid section value";
            if (!IsValidString(key, false))
                return "Invalid key value";

            section = section.ToLower();
            key = key.ToLower();

            // Serialises writers in this process only; the load, edit and save run as one step
            // under the lock.
            lock (typeof(ConfigSettings))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    //Create Settings file if not available
                    if (!File.Exists(settingXmlPath))
                    {
                        // A new file gets the declaration and a configuration root element, which
                        // CreateAndGetNode needs as DocumentElement.
                        XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
                        xmlDoc.AppendChild(xmlDoc.CreateElement("configuration"));
                        xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
                    }
                    else
                    {
                        xmlDoc.Load(settingXmlPath);
                    }

                    // The path is given without "configuration/"; CreateAndGetNode adds that
                    // prefix for the final lookup.
                    XmlNode xmlNode = CreateAndGetNode(xmlDoc, root + "/" + section.Replace('\\', '/') + "/" + key);
                    if (xmlNode != null)
                        xmlNode.InnerText = value;

                    xmlDoc.Save(settingXmlPath);
                    // Success returns an empty string, not null.
                    return "";
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
        }

        /// <summary>
        /// Creates every missing element along an "a/b/c" path, then returns the last one.
        /// </summary>
        private static XmlNode CreateAndGetNode(XmlDocument xDoc, string element)
        {
            string[] path = element.Split('/');
            if (path != null && path.Length > 0)
            {
                // The "//" queries match the first element of that name anywhere in the document,
                // not only under the configuration root.
                string nodePath = "//" + path[0];
                string targetNodePath = "//" + path[0];

                XmlNode root = xDoc.SelectSingleNode(nodePath);
                if (root == null)
                {
                    // The top element is appended to the document root; later levels go under the
                    // node found through targetNodePath.
                    xDoc.DocumentElement.AppendChild(xDoc.CreateElement(path[0]));
                }

                for (int i = 1; i < path.Length; i++)
                {
                    nodePath += '/' + path[i];

                    XmlNode xNode = xDoc.SelectSingleNode(nodePath);
                    if (xNode == null)
                    {
                        XmlNode cNode = xDoc.CreateElement(path[i]);
                        XmlNode pNode = xDoc.SelectSingleNode(targetNodePath);
                        pNode.AppendChild(cNode);
                    }
                    // targetNodePath follows nodePath one step behind, so it always names the
                    // parent of the element being created.
                    targetNodePath += '/' + path[i];
                }
                if (!element.StartsWith("configuration"))
                    element = "configuration/" + element;

                return xDoc.SelectSingleNode(element);
            }

            return null;
        }

        /// <summary>
        /// Validates Section and Key value
        /// </summary>
        /// <param name="str">Section or Key</param>
        /// <param name="isSection">True if Section</param>
        /// <returns>True if Valid, else False</returns>
        private static bool IsValidString(string str, bool isSection)
        {
            if (str == null)
                return false;
            if (str.Equals(string.Empty))
                return false;
            if (str.Trim().Length == 0)
                return false;
            // The first character must be a letter, so keys such as "1abc" or "_x" are rejected;
            // this keeps them valid as XML element names.
            if (!char.IsLetter(str[0]))
                return false;

            foreach (char ch in str)
            {
                if (!char.IsLetterOrDigit(ch))
                {
                    // Only a section may contain backslashes, because SetValue and GetValue turn
                    // them into path separators.
                    if (isSection && ch.Equals('\\'))
                        continue;
                    else
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Create Default values for Settings.xml
        /// </summary>
        /// <param name="strSettingXmlPath">Setting XML path</param>
        /// <returns>Null if success, else error - description</returns>
        public static string CreateDefaultSettings(string strSettingXmlPath)
        {
            try
            {
                // Defaults are written only when no file exists; an existing file is never topped
                // up with keys that are missing from it.
                if (!File.Exists(strSettingXmlPath))
                {
                    // Each call's error string is ignored.
                    SetValue(SchedulerComponents.EventWatcher_DLL, "ScheduleWatcher", "MinMailBodySizeInKB", "1", strSettingXmlPath);
                    SetValue(SchedulerComponents.EventWatcher_DLL, "ScheduleWatcher", "EmailDownloadOnSmtps",
                        "False", strSettingXmlPath);
                    SetValue(SchedulerComponents.EventWatcher_DLL, "DaltetraDirectoryWatcher", "IsSubDirectory", "false", strSettingXmlPath);
                    SetValue(SchedulerComponents.EventWatcher_DLL, "DaltetraDirectoryWatcher", "WatchDuration", "120000", strSettingXmlPath);
                    SetValue(SchedulerComponents.EventWatcher_DLL, "DaltetraFTPWatcher", "IsPassiveFTP", "false", strSettingXmlPath);

                    SetValue(SchedulerComponents.SchedulerService, "Plugins", "EnableCBBDeduplication", "false", strSettingXmlPath);
                    SetValue(SchedulerComponents.SchedulerService, "Plugins", "EnableSAN", "false", strSettingXmlPath);
                    SetValue(SchedulerComponents.SchedulerService, "Plugins", "EnableContinuousBackup", "false", strSettingXmlPath);
                    SetValue(SchedulerComponents.SchedulerService, "Plugins", "EnableMediaManager", "true", strSettingXmlPath);
                    SetValue(SchedulerComponents.SchedulerService, "Plugins", "EnableDataSecurity", "true", strSettingXmlPath);
                }
                return string.Empty;
            }
            catch(Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
