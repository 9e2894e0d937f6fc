/*
 * Adds sorted placement to the paged collection. AddOrUpdateItem computes where an item belongs
 * under the supplied comparer, then inserts it there or moves the existing entry. Because the
 * position comes from a binary search, the current contents must already be in comparer order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace App.Common.Sorting
{
    [DataContract]
    public class SortableIncrementalObservableCollection<T>: IncrementalObservableCollection<T>, ISortableCollection<T> where T : DataModel.Model.IBase
    {
        System.Collections.Generic.IComparer<T> Comparer;

        public SortableIncrementalObservableCollection(System.Collections.Generic.IComparer<T> comparer, Func<uint, Task<IncrementalLoadResult>> onLoadMoreItems) : base(onLoadMoreItems)
        {
            Comparer = comparer;
        }

        public void AddOrUpdateItem(T item)
        {
            // The index is computed against the list without the item itself. For an existing
            // item, this gives its final position after removal, which is the target Move expects.
            int newIndex = GetNewIndex(item);
            // Item is new, add rather than move
            if (!Contains(item))
            {
                Insert(newIndex, item);
            }
            else
            {
                int oldIndex = IndexOf(item);
                if (oldIndex != newIndex)
                {
                    Move(oldIndex, newIndex);
                }
            }
        }

        private int GetNewIndex(T item)
        {
            // Drops every element equal to item and then binary searches the rest. A miss returns
            // the bitwise complement of the insertion point, so -3 becomes 2. When items rank
            // equal, the index may be any of the tied positions.
            int index = this.Where(x => !x.Equals(item)).ToList().BinarySearch(item, Comparer);
            if (index < 0)
                return ~index;

            return index;
        }
    }
}
