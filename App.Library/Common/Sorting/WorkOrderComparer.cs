/*
 * Sorts WorkOrderReport items by Index ascending using explicit less-than and greater-than tests,
 * which avoid the overflow a subtraction could cause. Equal indexes return 0.
 */
using App.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

using DataModel.Model;

namespace App.Common.Sorting
{
    public class WorkOrderComparer : IComparer<WorkOrderReport>
    {
        public int Compare(WorkOrderReport x, WorkOrderReport y)
        {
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
