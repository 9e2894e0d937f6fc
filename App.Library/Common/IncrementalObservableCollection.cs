/*
 * Wraps a concurrent observable collection of IBase items around a paging callback supplied by the
 * caller. LoadMoreItemsAsync asks the callback for up to count items, stores the Latest marker it
 * reports, and sets HasMoreItems by whether a full page came back. The collection does not add
 * loaded items itself; it reads only the count and marker from the callback's result. Reset clears
 * the items and restores both properties to their starting values so paging can start again.
 * Lookup and removal match items by ID, not by reference.
 */
namespace App.Common
{
    using System;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using DataModel.Model;

    public struct LoadMoreItemsResult
    {
        public uint Count;
    }

    [DataContract]
    public class IncrementalObservableCollection<T> : ConcurrentObservableCollection<T> where T : IBase
    {
        private Func<uint, Task<IncrementalLoadResult>> OnLoadMoreItems;
        #region Properties

        private bool _HasMoreItems = true;
        private Guid _Latest = Guid.Empty;

        public bool HasMoreItems
        {
            get { return _HasMoreItems; }
            private set { _HasMoreItems = value; }
        }

        public Guid Latest
        {
            get { return _Latest; }
            private set { _Latest = value; }
        }

        #endregion

        public IncrementalObservableCollection(Func<uint, Task<IncrementalLoadResult>> onLoadMoreItems)
        {
            OnLoadMoreItems = onLoadMoreItems;
        }

        public void Reset()
        {
            Clear();
            Latest = Guid.Empty;
            HasMoreItems = true;
        }

        #region Loading

        private async Task<LoadMoreItemsResult> DoLoadItemsAsync(uint count)
        {      
            IncrementalLoadResult items = await OnLoadMoreItems(count);
            Latest = items.Latest;
            // A short page ends paging. Asking for 20 and getting 20 keeps HasMoreItems true,
            // while getting 7 sets it false. Getting more than was asked for also sets it false.
            HasMoreItems = items.Count == count;
            return new LoadMoreItemsResult() { Count = (uint)items.Count };
        }

        public async Task<LoadMoreItemsResult> LoadMoreItemsAsync(uint count)
        {
            return await DoLoadItemsAsync(count);
        }

        #endregion

        #region Remove
        public bool Contains(Guid id)
        {
            // Matches by ID through Find, so a different instance with the same ID counts as
            // present.
            return Find(x => x.ID.Equals(id)) != null;
        }

        public void Remove(Guid id)
        {
            // Only the first item with a matching ID is removed, and an unknown ID leaves the
            // collection unchanged.
            T item = Find(x => x.ID.Equals(id));
            if (item != null)
            {
                base.Remove(item);
            }
        }
        #endregion
    }


}
