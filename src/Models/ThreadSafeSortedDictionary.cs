/*
 * Wraps a SortedDictionary so that each add, lookup, assignment, clear and value listing runs
 * under one shared private lock. Every call locks on its own, so a ContainsKey check followed by
 * Add or the indexer are separate steps, and another thread can run between them.
 */
using System.Collections.Generic;

namespace Map.AddIn.WFS.Models
{
    class ThreadSafeSortedDictionary<T, U>
    {
        SortedDictionary<T, U> sd = new SortedDictionary<T,U>();
        object syncRoot = new object();

        public void Add(T key, U value)
        {
            lock (syncRoot)
            {
                sd.Add(key, value);
            }
        }

        public bool ContainsKey(T key)
        {
            lock (syncRoot)
            {
                return sd.ContainsKey(key);
            }
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                sd.Clear();
            }
        }

        public U this[T key]
        {
            get
            {
                lock (syncRoot)
                {
                    // A missing key throws, as in SortedDictionary itself.
                    return sd[key];
                }
            }
            set
            {
                lock (syncRoot)
                {
                    sd[key] = value;
                }
            }
        }

        /// <summary>
        /// Copies the values, in key order, into a new list while holding the lock, so callers can
        /// enumerate the result outside the lock without seeing later changes.
        /// </summary>
        public List<U> GetValues()
        {
            lock (syncRoot)
            {
                List<U> list = new List<U>();
                foreach (U value in sd.Values)
                {
                    list.Add(value);
                }
                return list;
            }
        }
    }
}
