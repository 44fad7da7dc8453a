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
    /// The items of a source collection converted to <typeparamref name="TTarget"/>, in the
    /// source's order; it follows the source's changes. Read-only.
    /// </summary>
    public class ConverterObservableCollection<TSource, TTarget> : IObservableCollection<TTarget>
    {
        private readonly ObservableCollection<TTarget> m_items = new ObservableCollection<TTarget>();
        private IObservableCollection<TSource> m_source;
        private readonly Func<TSource, TTarget> m_convert;

        public ConverterObservableCollection(IObservableCollection<TSource> source, Func<TSource, TTarget> convert)
        {
            m_source = source;
            m_convert = convert;
            m_items.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);
            ((INotifyPropertyChanged)m_items).PropertyChanged += (s, e) => PropertyChanged?.Invoke(this, e);
            // A null source (nothing to show yet) gives an empty collection.
            if (m_source != null)
                m_source.CollectionChanged += OnSourceCollectionChanged;
            Update();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The source collection whose items are converted; a new one is followed instead.</summary>
        public IObservableCollection<TSource> BaseCollection
        {
            get => m_source;
            set
            {
                if (m_source != null)
                    m_source.CollectionChanged -= OnSourceCollectionChanged;
                m_source = value;
                if (m_source != null)
                    m_source.CollectionChanged += OnSourceCollectionChanged;
                Update();
            }
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Update();

        /// <summary>Converts the source's items anew.</summary>
        public void Update()
        {
            m_items.Clear();
            if (m_source == null)
                return;
            foreach (var item in m_source.ToList())
                m_items.Add(m_convert(item));
        }

        public int Count => m_items.Count;
        public bool IsReadOnly => true;

        public TTarget this[int index]
        {
            get => m_items[index];
            set => throw new NotSupportedException();
        }

        public int IndexOf(TTarget item) => m_items.IndexOf(item);
        public bool Contains(TTarget item) => m_items.Contains(item);
        public void CopyTo(TTarget[] array, int arrayIndex) => m_items.CopyTo(array, arrayIndex);
        public IEnumerator<TTarget> GetEnumerator() => m_items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Add(TTarget item) => throw new NotSupportedException();
        public bool Remove(TTarget item) => throw new NotSupportedException();
        public void Clear() => throw new NotSupportedException();
        public void Insert(int index, TTarget item) => throw new NotSupportedException();
        public void RemoveAt(int index) => throw new NotSupportedException();
    }
}
