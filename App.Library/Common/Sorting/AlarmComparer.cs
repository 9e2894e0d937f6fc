/*
 * Orders alarm view models by Start descending, so the latest start sorts first and equal starts
 * compare as 0.
 */
using App.ViewModel;
using System.Collections.Generic;

namespace App.Common.Sorting
{
    public class AlarmComparer : IComparer<AlarmViewModel>
    {
        public int Compare(AlarmViewModel x, AlarmViewModel y)
        {
            if (x.Start > y.Start)
            {
                return -1;
            }
            else if (x.Start < y.Start)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
