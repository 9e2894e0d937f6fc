/*
 * Keeps a private list that any thread may read or change, with every access taking a lock on that
 * list. Each change raises CollectionChanged and then a "Count" PropertyChanged, both after the
 * lock is released, on the thread that made the change. The events carry the index the change was
 * actually made at, so a clamped Insert or Move position is reported as it was applied.
 * Enumeration walks a copy taken under the lock, so changes made during a loop do not affect it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace App.Common
{
    /// <summary>
    /// An observable list that may be changed from any thread: every change is made under a lock and then raised.
    /// </summary>
    public class ConcurrentObservableCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// The lock object for every member; since the list is private, only this class locks on
        /// it.
        /// </summary>
        private readonly List<T> _Items;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public ConcurrentObservableCollection()
        {
            _Items = new List<T>();
        }

        public ConcurrentObservableCollection(List<T> items)
        {
            // The given list is copied, so later changes to it do not reach this collection; a
            // null list throws.
            _Items = new List<T>(items);
        }

        public int Count
        {
            get { lock (_Items) return _Items.Count; }
        }

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get { lock (_Items) return _Items[index]; }
            set
            {
                T old;
                lock (_Items)
                {
                    old = _Items[index];
                    _Items[index] = value;
                }
                // The old value is read under the same lock as the write, so the Replace event
                // pairs the value that was actually overwritten with the new one.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public void Add(T item)
        {
            int index;
            lock (_Items)
            {
                // The index is taken before Add under the lock, so it is the new item's position
                // even when other threads add at the same time.
                index = _Items.Count;
                _Items.Add(item);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public void AddRange(IEnumerable<T> items)
        {
            // Each item is added under its own lock and raises its own Add event, so changes from
            // other threads may fall between two items.
            foreach (var item in items)
                Add(item);
        }

        public void Insert(int index, T item)
        {
            lock (_Items)
            {
                // An index past the end appends: with 3 items, Insert(10, x) puts x at 3 and the
                // event reports 3. A negative index still throws.
                index = Math.Min(index, _Items.Count);
                _Items.Insert(index, item);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public void Move(int oldIndex, int newIndex)
        {
            T item;
            lock (_Items)
            {
                item = _Items[oldIndex];
                _Items.RemoveAt(oldIndex);
                // The clamp uses the count after the removal: with 4 items, Move(0, 9) leaves 3,
                // puts the item at 3 (last) and reports 3 as the new index.
                newIndex = Math.Min(newIndex, _Items.Count);
                _Items.Insert(newIndex, item);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
        }

        public bool Remove(T item)
        {
            int index;
            lock (_Items)
            {
                index = _Items.IndexOf(item);
                // An item not in the list returns false and raises no event.
                if (index < 0)
                    return false;
                _Items.RemoveAt(index);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public void RemoveAt(int index)
        {
            T item;
            lock (_Items)
            {
                item = _Items[index];
                _Items.RemoveAt(index);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public void Clear()
        {
            lock (_Items) _Items.Clear();
            // Clear raises Reset, which carries no items, so listeners must reread the whole list.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public int IndexOf(T item)
        {
            lock (_Items) return _Items.IndexOf(item);
        }

        public bool Contains(T item)
        {
            lock (_Items) return _Items.Contains(item);
        }

        public T Find(Predicate<T> match)
        {
            // Returns default(T) when no item matches, so for reference types a miss cannot be
            // told from a stored null.
            lock (_Items) return _Items.Find(match);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (_Items) _Items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The copy is made under the lock and the enumerator runs over it after the lock is
            // released.
            lock (_Items) return _Items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
            // "Count" is raised for every change, including Replace and Move, which leave the
            // count as it was.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
        }
    }
}
