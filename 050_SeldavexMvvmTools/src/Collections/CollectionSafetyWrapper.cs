/*
 * Wraps an observable collection so each member call runs under one private lock. Enumeration
 * walks a copy taken under that lock. The wrapped collection's events are raised again with the
 * wrapper as sender. Each call is locked on its own, so two calls in a row, such as Count and then
 * the indexer, can see a change made between them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// Makes an observable collection safe to use from several threads: each access holds one lock,
    /// and enumeration runs over a copy. Events of the wrapped collection are passed on as its own.
    /// </summary>
    public class CollectionSafetyWrapper<T> : IObservableCollection<T>
    {
        private readonly IObservableCollection<T> m_collection;
        /// <summary>
        /// Only calls made through this wrapper take the lock. Code holding the wrapped collection
        /// itself changes it without the lock.
        /// </summary>
        private readonly object m_lock = new object();

        public CollectionSafetyWrapper(IObservableCollection<T> collection)
        {
            m_collection = collection;
            // The sender is replaced by the wrapper, so listeners see the object they subscribed
            // to.
            m_collection.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);
            m_collection.PropertyChanged += (s, e) => PropertyChanged?.Invoke(this, e);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public T this[int index]
        {
            get { lock (m_lock) return m_collection[index]; }
            set { lock (m_lock) m_collection[index] = value; }
        }

        public int Count { get { lock (m_lock) return m_collection.Count; } }

        public bool IsReadOnly => m_collection.IsReadOnly;

        public void Add(T item) { lock (m_lock) m_collection.Add(item); }

        public void Clear() { lock (m_lock) m_collection.Clear(); }

        public bool Contains(T item) { lock (m_lock) return m_collection.Contains(item); }

        public void CopyTo(T[] array, int arrayIndex) { lock (m_lock) m_collection.CopyTo(array, arrayIndex); }

        public int IndexOf(T item) { lock (m_lock) return m_collection.IndexOf(item); }

        public void Insert(int index, T item) { lock (m_lock) m_collection.Insert(index, item); }

        public bool Remove(T item) { lock (m_lock) return m_collection.Remove(item); }

        public void RemoveAt(int index) { lock (m_lock) m_collection.RemoveAt(index); }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> copy;
            // The copy is made under the lock, and the enumerator runs over it after the lock is
            // released. Changes made during a foreach then neither show up in it nor disturb it.
            lock (m_lock) copy = m_collection.ToList();
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
