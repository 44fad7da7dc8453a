using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// The shared part of the collections whose items are worked out from other collections: the
    /// read members over the worked-out items, the changes of those items told as its own, and the
    /// following of source collections. Read-only unless a derived class says otherwise.
    /// </summary>
    public abstract class DerivedObservableCollection<T> : IObservableCollection<T>
    {
        protected IList<T> m_items;

        /// <summary>An observable <paramref name="items"/> list has its changes re-raised as this collection's.</summary>
        protected DerivedObservableCollection(IList<T> items)
        {
            m_items = items;
            if (items is INotifyCollectionChanged collection)
                collection.CollectionChanged += (s, e) => OnCollectionChanged(e);
            if (items is INotifyPropertyChanged properties)
                properties.PropertyChanged += (s, e) => OnPropertyChanged(e);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e) => CollectionChanged?.Invoke(this, e);
        protected void OnPropertyChanged(PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);

        /// <summary>
        /// Follows <paramref name="value"/> in place of the source in <paramref name="field"/> (either may
        /// be null) and works the items out anew.
        /// </summary>
        protected void Follow<TSource>(ref IObservableCollection<TSource> field, IObservableCollection<TSource> value)
        {
            Unfollow(field);
            field = value;
            Follow(field);
            OnSourceChanged();
        }

        protected void Follow(INotifyCollectionChanged source)
        {
            if (source != null)
                source.CollectionChanged += OnSourceCollectionChanged;
        }

        protected void Unfollow(INotifyCollectionChanged source)
        {
            if (source != null)
                source.CollectionChanged -= OnSourceCollectionChanged;
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => OnSourceChanged();

        /// <summary>A followed source has changed.</summary>
        protected abstract void OnSourceChanged();

        public int Count => m_items.Count;
        public virtual bool IsReadOnly => true;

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

        public virtual void Add(T item) => throw new NotSupportedException();
        public virtual bool Remove(T item) => throw new NotSupportedException();
        public virtual void Clear() => throw new NotSupportedException();
        public void Insert(int index, T item) => throw new NotSupportedException();
        public virtual void RemoveAt(int index) => throw new NotSupportedException();
    }
}
