using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// A dictionary whose elements can be listed and bound: every change of an entry raises a
    /// collection reset and a change of Count.
    /// </summary>
    public class ObservableElementDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly Dictionary<TKey, TValue> m_items = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public int Count => m_items.Count;

        /// <summary>Setting a key adds the entry or replaces its value.</summary>
        public TValue this[TKey key]
        {
            get => m_items[key];
            set
            {
                m_items[key] = value;
                OnChanged();
            }
        }

        /// <summary>False, and no change raised, when the key is not there.</summary>
        public bool Remove(TKey key)
        {
            if (!m_items.Remove(key))
                return false;
            OnChanged();
            return true;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void OnChanged()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
