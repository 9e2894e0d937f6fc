/*
 * Provides list helpers that merge one list into another, either by the element's own equality or,
 * for Base items, by matching ID.
 */
using DataModel.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Common
{
    public static class ListExtensions
    {
        /// <summary>
        /// Removes all items that are in the old list, but not in the new list and inserts all non existing items.
        /// </summary>
        public static void Replace<T>(this List<T> list, List<T> newList)
        {
            // Iterates over a copy so that items can be removed from list during the loop.
            foreach (T item in list.ToList())
            {
                if (!newList.Contains(item))
                {
                    list.Remove(item);
                }
            }

            // After the removal pass, every remaining item is also in newList, so AddOrUpdate
            // moves each one to the end in newList's order. Without duplicates, list ends up in
            // newList's order.
            list.AddOrUpdate(newList);
        }

        public static void AddOrUpdate<T>(this List<T> list, List<T> updates)
        {
            foreach (T item in updates)
            {
                // Uses the element's equality, so an item equal to one already present removes its
                // first occurrence. The incoming copy is then added at the end, not at the old
                // position.
                if (list.Contains(item))
                {
                    list.Remove(item);
                }

                list.Add(item);
            }
        }

        public static void AddOrUpdate<T>(this List<T> list, List<T> updates, Action<T, T> OnUpdate) where T : Base
        {
            foreach (T item in updates)
            {
                // Matches by ID rather than equality. Existing items keep their position, and
                // OnUpdate decides how the incoming item is merged into the client copy.
                T clientItem = list.FirstOrDefault(x => x.ID.Equals(item.ID));
                if (clientItem == null)
                {
                    list.Add(item);
                }
                else
                {
                    OnUpdate(clientItem, item);
                }
            }
        }

        public static void RemoveMany<T>(this List<T> list, List<T> itemsToRemove) where T : Base
        {
            foreach(T item in itemsToRemove)
            {
                // Removes the first list item with the same ID, so a different instance with a
                // matching ID is enough.
                T i = list.FirstOrDefault(x => x.ID.Equals(item.ID));
                if(i != null)
                {
                    list.Remove(i);
                }
            }
        }
    }
}
