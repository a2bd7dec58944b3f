/*
 * Pairs each member of an enum type T with a display name in which underscores become spaces, so a
 * member Every_Day is shown as "Every Day".
 */
using System;
using System.Collections.Generic;

namespace Automation.SchedulerLibrary
{
    public class EnumWithName<T>
    {
        #region Properties
        public string Name { get; set; }
        public T Value { get; set; }

        public static EnumWithName<T>[] ParseEnum()
        {
            List<EnumWithName<T>> result = new List<EnumWithName<T>>();

            // T must be an enum type, because Enum.GetValues throws an ArgumentException for any
            // other type.
            foreach (T val in Enum.GetValues(typeof(T)))
            {
                result.Add(new EnumWithName<T>()
                {
                    Name = Enum.GetName(typeof(T), val).Replace('_', ' '),
                    Value = (T)val
                });
            }
            return result.ToArray();
        }
        #endregion
    }
}
