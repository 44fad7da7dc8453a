using System;
using System.Collections.Generic;
using System.Linq;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// The items of a base collection that pass a filter, in the base collection's order. It follows
    /// the base collection's changes by itself; a change of what the filter reads needs
    /// <see cref="Update"/>. Add and the removals act on the base collection.
    /// </summary>
    public class FilteredObservableCollection<T> : DerivedObservableCollection<T>
    {
        private readonly Func<T, bool> m_filter;
        private IObservableCollection<T> m_baseCollection;

        public FilteredObservableCollection(IObservableCollection<T> baseCollection, Func<T, bool> filter)
            : base(new ObservableCollection<T>())
        {
            m_filter = filter;
            BaseObservableCollection = baseCollection;
        }

        /// <summary>The collection that is filtered; null gives an empty collection</summary>
        public IObservableCollection<T> BaseObservableCollection
        {
            get => m_baseCollection;
            set => Follow(ref m_baseCollection, value);
        }

        protected override void OnSourceChanged() => Update();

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
                    ((ObservableCollection<T>)m_items).Move(old, i);
                else
                    m_items.Insert(i, wanted[i]);
            }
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
