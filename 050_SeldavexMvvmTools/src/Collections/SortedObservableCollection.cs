using System;
using System.Collections.Generic;
using System.Linq;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// The items of a base collection in the order of a comparison, following the base collection's
    /// changes; with <c>distinct</c> an item that compares equal to an earlier one is left out. Add
    /// and the removals act on the base collection (an own list while none is set).
    /// </summary>
    public class SortedObservableCollection<T> : DerivedObservableCollection<T>
    {
        private readonly Comparison<T> m_comparison;
        private readonly bool m_distinct;
        private IObservableCollection<T> m_baseCollection;

        public SortedObservableCollection(IObservableCollection<T> baseCollection, Comparison<T> comparison, bool distinct = false)
            : base(new ObservableCollection<T>())
        {
            m_comparison = comparison;
            m_distinct = distinct;
            BaseObservableCollection = baseCollection;
        }

        /// <summary>The collection that is sorted; null gives an own, empty one</summary>
        public IObservableCollection<T> BaseObservableCollection
        {
            get => m_baseCollection;
            set => Follow(ref m_baseCollection, value ?? new ObservableCollection<T>());
        }

        protected override void OnSourceChanged() => Update();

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

        public override bool IsReadOnly => false;
        public override void Add(T item) => m_baseCollection.Add(item);
        public override bool Remove(T item) => m_baseCollection.Remove(item);

        public override void Clear()
        {
            foreach (T item in m_items.ToList())
                m_baseCollection.Remove(item);
        }

        public override void RemoveAt(int index) => m_baseCollection.Remove(m_items[index]);
    }
}
