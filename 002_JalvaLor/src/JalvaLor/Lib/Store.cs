using System;
using System.Collections;
using System.Collections.Generic;

namespace JalvaLor.Lib
{
    /// <summary>
    /// Represents store object to hold object on store its entities
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class Store<T> : ICollection, IEnumerable
    {
        /// <summary>
        /// Backed by a List, so items keep their insertion order and duplicates and nulls (for
        /// reference types) are allowed.
        /// </summary>
        private List<T> _items = new List<T>();

        /// <summary>
        /// Gets the total item count in store
        /// </summary>
        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        /// <summary>
        /// Add item into store
        /// </summary>
        /// <param name="item">Entity to add</param>
        /// <returns>Returns Boolean for success/failure</returns>
        public bool Add(T item)
        {
            _items.Add(item);
            // Always returns true; List.Add reports no failure.
            return true;
        }

        /// <summary>
        /// Add range of items to store
        /// </summary>
        /// <param name="items">Entities to add</param>
        /// <returns>Returns Boolean for success/failure</returns>
        public bool AddRange(IEnumerable<T> items)
        {
            _items.AddRange(items);
            return true;
        }

        /// <summary>
        /// Get entity from store
        /// </summary>
        /// <param name="index">Index of entity to retrive</param>
        /// <returns>Returns retrived entity </returns>
        public T Get(int index)
        {
            // An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
            return _items[index];
        }

        /// <summary>
        /// Removes the specified entity from store
        /// </summary>
        /// <param name="item">Entity to remove</param>
        /// <returns>Returns Boolean for success/failure</returns>
        public bool Remove(T item)
        {
            // Returns false when the item was not in the store; only the first matching item is
            // removed.
            return _items.Remove(item);
        }

        /// <summary>
        /// Iterates store items
        /// </summary>
        /// <returns>Returns IEnumerator holds current items</returns>
        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #region ICollection Members

        /// <summary>
        /// Copies through the non-generic ICollection, so the target array's element type must
        /// accept T.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        public bool IsSynchronized
        {
            // Access is not synchronized; callers sharing a store across threads must lock
            // SyncRoot themselves.
            get { return false; }
        }

        public object SyncRoot
        {
            get { return ((ICollection)_items).SyncRoot; }
        }

        #endregion
    }
}
