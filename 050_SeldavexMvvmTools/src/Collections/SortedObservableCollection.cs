using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// The items of a base collection in the order of a comparison, following the base collection's
    /// changes; with <c>distinct</c> an item that compares equal to an earlier one is left out. Add
    /// and the removals act on the base collection (an own list while none is set).
    /// </summary>
    public class SortedObservableCollection<T> : IObservableCollection<T>
    {
        private readonly ObservableCollection<T> m_items = new ObservableCollection<T>();
        private readonly Comparison<T> m_comparison;
        private readonly bool m_distinct;
        private IObservableCollection<T> m_baseCollection;

        public SortedObservableCollection(IObservableCollection<T> baseCollection, Comparison<T> comparison, bool distinct = false)
        {
            m_comparison = comparison;
            m_distinct = distinct;
            m_items.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);
            ((INotifyPropertyChanged)m_items).PropertyChanged += (s, e) => PropertyChanged?.Invoke(this, e);
            BaseObservableCollection = baseCollection;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The collection that is sorted; null gives an own, empty one</summary>
        public IObservableCollection<T> BaseObservableCollection
        {
            get => m_baseCollection;
            set
            {
                if (m_baseCollection != null)
                    m_baseCollection.CollectionChanged -= OnBaseCollectionChanged;
                m_baseCollection = value ?? new ObservableCollection<T>();
                m_baseCollection.CollectionChanged += OnBaseCollectionChanged;
                Update();
            }
        }

        private void OnBaseCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) => Update();

        /// <summary>Sorts the base collection's items again.</summary>
        public void Update()
        {
            var sorted = new List<T>();
            foreach (T item in m_baseCollection)
            {
                int index = sorted.FindIndex(i => m_comparison(i, item) > 0);
                if (m_distinct && sorted.Any(i => m_comparison(i, item) == 0)) continue;
                sorted.Insert(index < 0 ? sorted.Count : index, item);
            }
            if (sorted.SequenceEqual(m_items)) return;
            m_items.Clear();
            foreach (T item in sorted) m_items.Add(item);
        }

        public int Count => m_items.Count;
        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => m_items[index];
            set => throw new NotSupportedException();
        }

        public int IndexOf(T item) => m_items.IndexOf(item);
        public bool Contains(T item) => m_items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => m_items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => m_items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Add(T item) => m_baseCollection.Add(item);
        public bool Remove(T item) => m_baseCollection.Remove(item);

        public void Clear()
        {
            foreach (T item in m_items.ToList())
                m_baseCollection.Remove(item);
        }

        public void Insert(int index, T item) => throw new NotSupportedException();
        public void RemoveAt(int index) => m_baseCollection.Remove(m_items[index]);
    }
}
