/*
 * Holds schedule records both in memory and for XML. Two small structs pair a task-schedule key
 * either with a name and file path or with a full ScheduleInfo. TaskSchedules keeps an ArrayList
 * of ScheduleInfo that XmlSerializer writes as TaskSchedules/Schedules/Schedule elements.
 * Schedules are changed by list index or by name, and name matching ignores case by comparing
 * ToLower forms.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace TaskStructure
{
    public struct ScheduleData
    {
        public int TaskScheduleKey;
        public string ScheduleName;
        public string XMLFilePath;

        public ScheduleData(int taskKey, string schName, string filePath)
        {
            TaskScheduleKey = taskKey;
            ScheduleName = schName;
            XMLFilePath = filePath;
        }
    }

    public struct ScheduleInfoWithKey
    {
        public int TaskScheduleKey;
        public ScheduleInfo Schedule;

        public ScheduleInfoWithKey(int taskIndex, ScheduleInfo sch)
        {
            TaskScheduleKey = taskIndex;
            Schedule = sch;
        }
    }

    [XmlRoot("TaskSchedules")]
    public class TaskSchedules
    {
        [XmlArray("Schedules")]
        [XmlArrayItem("Schedule", typeof(ScheduleInfo))]
        public ArrayList _schedules;

        [XmlElement]
        public ScheduleInfo Schedule;

        /// <summary>
        /// This field is private, so XmlSerializer neither writes nor reads it, and after loading
        /// it holds no path until SetScheduleXMLFilePath is called.
        /// </summary>
        string myScheduleXMLfilePath;

        public TaskSchedules()
        { 
            _schedules = new ArrayList();
        }

        public void AddSchedule(ScheduleInfo scheduleInfo)
        {
            _schedules.Add(scheduleInfo);
        }

        public void UpdateSchedule(int index, ScheduleInfo scheduleInfo)
        {
            _schedules[index] = scheduleInfo;
        }

        /// <summary>
        /// Replaces only the first entry whose name matches and reports whether one was found; a
        /// null or empty name returns false without searching. Each stored entry needs a non-null
        /// Name, since ToLower is called on it.
        /// </summary>
        public bool UpdateSchedule(ScheduleInfo scheduleInfo)
        {
            if (string.IsNullOrEmpty(scheduleInfo.Name))
                return false;
            for (int i = 0; i < _schedules.Count; i++)
            {
                if (((ScheduleInfo)_schedules[i]).Name.ToLower() == scheduleInfo.Name.ToLower())
                {
                    _schedules[i] = scheduleInfo;
                    return true;
                }
                
            }

            return false;
        }

        public void DeleteSchedule(int index)
        {
            _schedules.RemoveAt(index);
        }

        /// <summary>
        /// Removes at most one entry, the first match, so duplicate names need repeated calls.
        /// </summary>
        public bool DeleteScheduleByName(string scheduleName)
        {
            for (int i = 0; i < _schedules.Count; i++)
            {
                if (((ScheduleInfo)_schedules[i]).Name.ToLower() == scheduleName.ToLower())
                {
                    _schedules.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        public string GetScheduleXMLFilePath()
        {
            return myScheduleXMLfilePath;
        }

        public void SetScheduleXMLFilePath(string schedulefilePath)
        {
            myScheduleXMLfilePath = schedulefilePath;
        }
    }
}
