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
    /// The items of a base collection that pass a filter, in the base collection's order. It follows
    /// the base collection's changes by itself; a change of what the filter reads needs
    /// <see cref="Update"/>. Add and the removals act on the base collection.
    /// </summary>
    public class FilteredObservableCollection<T> : IObservableCollection<T>
    {
        private readonly ObservableCollection<T> m_items = new ObservableCollection<T>();
        private readonly Func<T, bool> m_filter;
        private IObservableCollection<T> m_baseCollection;

        public FilteredObservableCollection(IObservableCollection<T> baseCollection, Func<T, bool> filter)
        {
            m_filter = filter;
            m_items.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);
            ((INotifyPropertyChanged)m_items).PropertyChanged += (s, e) => PropertyChanged?.Invoke(this, e);
            BaseObservableCollection = baseCollection;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The collection that is filtered; null gives an empty collection</summary>
        public IObservableCollection<T> BaseObservableCollection
        {
            get => m_baseCollection;
            set
            {
                if (m_baseCollection != null)
                    m_baseCollection.CollectionChanged -= OnBaseCollectionChanged;
                m_baseCollection = value;
                if (m_baseCollection != null)
                    m_baseCollection.CollectionChanged += OnBaseCollectionChanged;
                Update();
            }
        }

        private void OnBaseCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) => Update();

        /// <summary>
        /// Applies the filter again: items that no longer pass are removed, the others are inserted or
        /// moved to their place, so items that stay keep their containers (and a selection).
        /// </summary>
        public void Update()
        {
            List<T> wanted = m_baseCollection?.Where(m_filter).ToList() ?? new List<T>();
            for (int i = m_items.Count - 1; i >= 0; i--)
            {
                if (!wanted.Contains(m_items[i]))
                    m_items.RemoveAt(i);
            }
            for (int i = 0; i < wanted.Count; i++)
            {
                if (i < m_items.Count && EqualityComparer<T>.Default.Equals(m_items[i], wanted[i]))
                    continue;
                int old = -1;
                for (int j = i + 1; j < m_items.Count && old < 0; j++)
                {
                    if (EqualityComparer<T>.Default.Equals(m_items[j], wanted[i]))
                        old = j;
                }
                if (old >= 0)
                    m_items.Move(old, i);
                else
                    m_items.Insert(i, wanted[i]);
            }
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
