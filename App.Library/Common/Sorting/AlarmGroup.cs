/*
 * Pairs an AlarmGroupType tag (NewAlarms or Alarms) with an Items value of any type T. Both are
 * set in the constructor and stay publicly settable.
 */
using System;

namespace App.Common.Sorting
{
    public enum AlarmGroupType
    {
        NewAlarms,
        Alarms
    }

    public class AlarmGroup<T>
    {
        public AlarmGroupType Type { get; set; }
        public T Items { get; set; }

        public AlarmGroup(AlarmGroupType type, T items) : base()
        {
            Type = type;
            Items = items;
        }
    }
}
