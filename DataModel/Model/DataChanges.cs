/*
 * Gathers lists of updated and removed items, plus originals keyed by Guid, into one change set
 * whose flags tell whether anything needs applying. Every constructor except the three-list one
 * creates fresh empty lists, so the flags and Add calls work at once, and the flags also treat a
 * null list as empty.
 */
using System;
using System.Collections.Generic;

namespace DataModel.Model
{
    public partial class DataChanges<T>
    {
        public List<T> RemovedItems { get; set; }
        public List<KeyValuePair<Guid, T>> OriginalItems { get; set; }

        public bool HasChanges
        {
            get { return HasUpdatedItems || HasRemovedItems; }
        }
        public bool HasUpdatedItems
        {
            get { return UpdatedItems != null && UpdatedItems.Count > 0; }
        }
        public bool HasRemovedItems
        {
            get { return RemovedItems != null && RemovedItems.Count > 0; }
        }

        public DataChanges(List<T> updated, List<T> removed, List<KeyValuePair<Guid, T>> original)
        {
            UpdatedItems = updated;
            RemovedItems = removed;
            OriginalItems = original;
        }
        public DataChanges(List<T> updated)
            : this(updated, new List<T>(), new List<KeyValuePair<Guid, T>>())
        {
        }
        public DataChanges()
            : this(new List<T>())
        {
        }
        /// <summary>
        /// Chains to the empty constructor first, so UpdatedItems exists before the item is added.
        /// </summary>
        public DataChanges(T singleItem)
            : this()
        {
            UpdatedItems.Add(singleItem);
        }

        public override string ToString()
        {
            // A count of zero prints as null, the same as a missing list. For example, 0 updated
            // and 2 removed gives "Updated: null Removed 2".
            return string.Format("{0} Updated: {1} Removed {2}", base.ToString(), HasUpdatedItems ? UpdatedItems.Count.ToString() : "null", HasRemovedItems ? RemovedItems.Count.ToString() : " null");
        }
    }
}
