/*
 * Passes the PropertyChanged events of a collection's elements to one handler. Each non-null
 * element present at construction is subscribed. When the collection raises CollectionChanged,
 * every subscription is dropped and the current elements are subscribed again. A collection
 * without CollectionChanged keeps the elements it had at construction. Dispose ends both kinds of
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// Hands the PropertyChanged events of every element of a collection to one handler, following
    /// the elements as they are added and removed, until disposed.
    /// </summary>
    public class CollectionElementPropertyObserver<T> : IDisposable where T : INotifyPropertyChanged
    {
        private readonly ICollection<T> m_collection;
        private readonly PropertyChangedEventHandler m_handler;
        /// <summary>
        /// The exact elements that were subscribed, with an element that appears twice listed
        /// twice. Detach can then unsubscribe elements that have already left the collection.
        /// </summary>
        private readonly List<T> m_observed = new List<T>();

        public CollectionElementPropertyObserver(ICollection<T> collection, PropertyChangedEventHandler handler)
        {
            m_collection = collection;
            m_handler = handler;
            if (m_collection is INotifyCollectionChanged notify)
                notify.CollectionChanged += OnCollectionChanged;
            Attach();
        }

        private void Attach()
        {
            foreach (var item in m_collection)
            {
                if (item == null)
                    continue;
                item.PropertyChanged += m_handler;
                m_observed.Add(item);
            }
        }

        private void Detach()
        {
            foreach (var item in m_observed)
                item.PropertyChanged -= m_handler;
            m_observed.Clear();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Detach runs first so no element keeps a second copy of the handler. An element that
            // was removed loses its handler here.
            Detach();
            Attach();
        }

        public void Dispose()
        {
            if (m_collection is INotifyCollectionChanged notify)
                notify.CollectionChanged -= OnCollectionChanged;
            Detach();
        }
    }
}
