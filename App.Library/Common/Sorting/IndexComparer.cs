/*
 * Defines ISortableByIndex for objects that expose an int Index, plus a comparer that orders them
 * by that Index ascending.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Common.Sorting
{
    public interface ISortableByIndex
    {
        /// <summary>
        /// A sortable int-value.
        /// </summary>
        int Index { get; }
    }

    public class IndexComparer : IComparer<ISortableByIndex>
    {
        public int Compare(ISortableByIndex x, ISortableByIndex y)
        {
            // Uses explicit comparisons instead of subtraction, so values such as int.MinValue and
            // int.MaxValue cannot overflow into the wrong sign.
            if (x.Index < y.Index)
            {
                return -1;
            }
            else if (x.Index > y.Index)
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
