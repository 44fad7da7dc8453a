/*
 * Shows the items of several observable collections, one collection after the other in the order
 * they were added. Any change in any of them rebuilds the whole item list and raises a Reset.
 * Collections marked as owned are disposed, if disposable, when they are removed. Dispose removes
 * all of them.
 */
using System;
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
    public class MergingObservableCollection<T> : DerivedObservableCollection<T>, IDisposable
    {
        /// <summary>
        /// The order of this list is the order of the merged items.
        /// </summary>
        private readonly List<IObservableCollection<T>> m_collections = new List<IObservableCollection<T>>();
        /// <summary>
        /// The collections marked as owned, each held once.
        /// </summary>
        private readonly HashSet<IObservableCollection<T>> m_owned = new HashSet<IObservableCollection<T>>();

        public MergingObservableCollection(bool ownsCollections, params IObservableCollection<T>[] collections)
            : base(new List<T>())
        {
            // The one ownsCollections flag applies to every collection passed in. Null entries are
            // skipped by AddCollection.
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

        public void AddCollection(IObservableCollection<T> collection, bool owned = false)
        {
            if (collection == null) return;
            m_collections.Add(collection);
            if (owned) m_owned.Add(collection);
            Follow(collection);
            Update();
        }

        /// <summary>The merged collection at the given position (e.g. an ear's index).</summary>
        public IObservableCollection<T> GetCollection(int index) => m_collections[index];

        public bool RemoveCollection(IObservableCollection<T> collection)
        {
            if (collection == null || !m_collections.Remove(collection)) return false;
            Unfollow(collection);
            // An owned collection is disposed only after it is no longer followed or listed.
            if (m_owned.Remove(collection)) (collection as IDisposable)?.Dispose();
            Update();
            return true;
        }

        protected override void OnSourceChanged() => Update();

        private void Update()
        {
            // A new list replaces the old one on each change. For example, collections [a, b] and
            // [c] give a, b, c, and a change in either one builds it again. It is a plain list, so
            // nothing is forwarded from it.
            m_items = m_collections.SelectMany(c => c).ToList();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }

        public void Dispose()
        {
            // RemoveCollection changes the list, so removal walks a copy. Each removal raises its
            // own Reset.
            foreach (var collection in m_collections.ToList()) RemoveCollection(collection);
        }
    }
}
