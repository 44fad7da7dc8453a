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
    /// The items of several collections one after the other, following their changes. A collection
    /// added as owned is disposed (when disposable) once it is removed or this collection is disposed.
    /// The merged view itself takes no items.
    /// </summary>
    public class MergingObservableCollection<T> : IObservableCollection<T>, IDisposable
    {
        private readonly List<IObservableCollection<T>> m_collections = new List<IObservableCollection<T>>();
        private readonly HashSet<IObservableCollection<T>> m_owned = new HashSet<IObservableCollection<T>>();
        private List<T> m_items = new List<T>();

        public MergingObservableCollection(bool ownsCollections, params IObservableCollection<T>[] collections)
        {
            foreach (var collection in collections) AddCollection(collection, ownsCollections);
        }

        public MergingObservableCollection(IObservableCollection<T> first, IObservableCollection<T> second, bool ownsCollections)
            : this(ownsCollections, first, second)
        {
        }

        public MergingObservableCollection(IList<IObservableCollection<T>> collections, bool ownsCollections = false)
            : this(ownsCollections, collections.ToArray())
        {
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public void AddCollection(IObservableCollection<T> collection, bool owned = false)
        {
            if (collection == null) return;
            m_collections.Add(collection);
            if (owned) m_owned.Add(collection);
            collection.CollectionChanged += OnCollectionChanged;
            Update();
        }

        public bool RemoveCollection(IObservableCollection<T> collection)
        {
            if (collection == null || !m_collections.Remove(collection)) return false;
            collection.CollectionChanged -= OnCollectionChanged;
            if (m_owned.Remove(collection)) (collection as IDisposable)?.Dispose();
            Update();
            return true;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) => Update();

        private void Update()
        {
            m_items = m_collections.SelectMany(c => c).ToList();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }

        public void Dispose()
        {
            foreach (var collection in m_collections.ToList()) RemoveCollection(collection);
        }

        public int Count => m_items.Count;
        public bool IsReadOnly => true;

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
        public void Add(T item) => throw new NotSupportedException();
        public bool Remove(T item) => throw new NotSupportedException();
        public void Clear() => throw new NotSupportedException();
        public void Insert(int index, T item) => throw new NotSupportedException();
        public void RemoveAt(int index) => throw new NotSupportedException();
    }
}
