using System;
using System.Xml.Serialization;
using Automation.SchedulerLibrary;

namespace TaskStructure
{
    /// <summary>
    /// Serialized part of a schedule that fires on a system event rather than at a calendar time.
    /// </summary>
    public class SystemScheduleInfo
    {
        /// <summary>
        /// Type of the observers to be deployed: Idle, StartUp or Log On
        /// </summary>
        [XmlAttribute]
        public ScheduleInfo.SystemSchType Type;
        /// <summary>
        /// Specific to Idle. The Idle observers would run when the computer is Idle for specified time.
        /// </summary>
        [XmlElement]
        public int IdleMinutes;
    }
}
