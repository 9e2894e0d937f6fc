/*
 * Orders pins so that pins without an alarm come before pins with one. Between two alarmed pins,
 * the one whose alarm IsBetterThan the other sorts later.
 */
using App.ViewModel;
using System.Collections.Generic;

namespace App.Common.Sorting
{
    class LocationPinComparer : IComparer<LocationPinViewModel>
    {
        public int Compare(LocationPinViewModel x, LocationPinViewModel y)
        {
            if(x.HasAlarm && y.HasAlarm)
            {
                // Never returns 0 for two alarmed pins. When neither alarm is better, x sorts
                // first.
                if(!x.Alarm.IsBetterThan(y.Alarm))
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
            else if(x.HasAlarm && !y.HasAlarm)
            {
                return 1;
            }
            else if(!x.HasAlarm && y.HasAlarm)
            {
                return -1;
            }
            return 0;
        }
    }
}
