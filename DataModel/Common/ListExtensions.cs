/*
 * Treats two lists as equal when counts match and every item of the first occurs in the second.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataModel.Common
{
    public static class ListExtensions
    {
        public static bool SequenceEqualsIgnoreOrder<T>(this List<T> items, List<T> otheritems)
        {
            return items.Count == otheritems.Count && items.All(otheritems.Contains);
        }
    }
}
