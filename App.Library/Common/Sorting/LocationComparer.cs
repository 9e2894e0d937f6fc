/*
 * Orders Location objects by Name using string.CompareTo, which compares by the current culture.
 */
using App.ViewModel;
using System;
using System.Collections.Generic;

using DataModel.Model;

namespace App.Common.Sorting
{
    public class LocationComparer : IComparer<Location>
    {
        public int Compare(Location x, Location y)
        {
            return x.Name.CompareTo(y.Name);
        }
    }
}
