/*
 * Wraps an observable collection of data items as a data set, exposing list-style access and
 * serializing only the collection through its Data property. The constructors and the Data setter
 * subscribe to the collection's change and property events, and the setter unsubscribes from the
 * old collection before swapping. Collection changes set or clear each item's data parent when T
 * is IChildData, then are re-raised as this object's CollectionChanged. The collection's HasData,
 * HasNewData and IsModified notifications are forwarded, so the set's flags combine its own state
 * with the collection's.
 */
using Common.Data.Helpers;
using Common.Interfaces;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Common;

[JsonObject]
public class CollectionDataSet<T> : DataSet<AsyncObservableDataCollection<T>>, ICollectionDataSet<T> where T : class, IData
{
    public event NotifyCollectionChangedEventHandler CollectionChanged;

    /// <summary>
    /// Each constructor starts with a fresh empty collection and subscribes to it; the
    /// session-taking overload also stores the session and passes the database key to the base.
    /// </summary>
    public CollectionDataSet(TestId testId = 0) : base(testId)
    {
        m_data = new AsyncObservableDataCollection<T>();
        m_data.CollectionChanged += OnCollectionChanged;
        m_data.PropertyChanged += OnCollectionPropertyChanged;
    }

    public CollectionDataSet(TestId testId, ISession session, object dbKey = null) : base(testId, dbKey)
    {
        Session = session;
        m_data = new AsyncObservableDataCollection<T>();
        m_data.CollectionChanged += OnCollectionChanged;
        m_data.PropertyChanged += OnCollectionPropertyChanged;
    }

    public CollectionDataSet(ISession session, object dbKey) : this(TestId.None, session, dbKey)
    {
    }

    [JsonIgnore]
    public Dispatcher Dispatcher => m_data?.Dispatcher ?? Dispatcher.CurrentDispatcher;
    public IEnumerator<T> GetEnumerator()
    {
        return m_data.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    [JsonIgnore]
    public int Count => Data?.Count ?? 0;

    [JsonIgnore]
    [CloneIgnore]
    public override bool HasData => m_data != null && m_data.Count > 0;

    [JsonIgnore]
    public override bool HasNewData
    {
        // The collection's flag only counts while it holds items; an empty collection flagged as
        // new leaves this false unless the base flag is set.
        get => base.HasNewData || (HasData && m_data.HasNewData);
        set
        {
            // Writes go to both the collection and the base, so clearing the flag clears it on
            // both sides.
            m_data.HasNewData = value;
            base.HasNewData = value;
        }
    }

    [JsonIgnore]
    public override bool IsModified
    {
        get => base.IsModified || (HasData && m_data.IsModified);
        set
        {
            // Returns early only when both the base field and the collection already hold the
            // value, which stops a loop when the collection's IsModified notification feeds back
            // into this setter.
            if (value == m_isModified && value == m_data.IsModified) return;
            m_data.IsModified = value;
            base.IsModified = value;
        }
    }

    public void Add(T item)
    {
        Data.Add(item);
    }

    public bool Remove(T item)
    {
        return Data.Remove(item);
    }

    public override void Clear()
    {
        // Clear and Contains tolerate a null collection, doing nothing or returning false.
        Data?.Clear();
    }

    public bool Contains(T item)
    {
        return Data?.Contains(item) ?? false;
    }

    public int IndexOf(T item)
    {
        return Data.IndexOf(item);
    }

    public void Insert(int index, T item)
    {
        Data.Insert(index, item);
    }

    public void RemoveAt(int index)
    {
        Data.RemoveAt(index);
    }

    public void CopyTo(T[] array, int index)
    {
        Data.CopyTo(array, index);
    }

    [JsonIgnore]
    public T this[int index]
    {
        get => Data[index];
        set => Data[index] = value;
    }

    [JsonProperty]
    public override AsyncObservableDataCollection<T> Data
    {
        get => m_data;
        set
        {
            if (value == m_data) return;
            // Flags are captured before the swap so change notifications are raised only for flags
            // whose value actually changed.
            bool hasData = HasData;
            bool hasNewData = HasNewData;
            if (m_data != null)
            {
                m_data.CollectionChanged -= OnCollectionChanged;
                m_data.PropertyChanged -= OnCollectionPropertyChanged;
            }
            m_data = value;
            if (m_data != null)
            {
                m_data.CollectionChanged += OnCollectionChanged;
                m_data.PropertyChanged += OnCollectionPropertyChanged;
            }
            if (hasData != HasData) OnPropertyChanged(nameof(HasData));
            if (hasNewData != HasNewData) OnPropertyChanged(nameof(HasNewData));
            // Adopts the new collection's modified state; assigning null leaves IsModified
            // untouched.
            if (m_data != null) IsModified = m_data.IsModified;
        }
    }

    void OnCollectionPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            case nameof(HasData):
                OnPropertyChanged(nameof(HasData));
                break;
            case nameof(HasNewData):
                OnPropertyChanged(nameof(HasNewData));
                break;
            case nameof(IsModified):
                // Copies the collection's state into this set's IsModified, which also sets the
                // base flag.
                var observableData = sender as AsyncObservableDataCollection<T>;
                if (observableData != null)
                {
                    IsModified = observableData.IsModified;
                }
                break;
        }
    }

    void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
        //Foreach on the child class to set the parent
        void _SetParent(System.Collections.IEnumerable items, IDataSet dataSet)
        {
            if (items != null)
                foreach (T item in items)
                {
                    if (item is IChildData childData)
                        childData.GetDataParent().DataParent = dataSet;
                }
        }

        //Callback to set the items' "DataParent" if this is IChildData
        if (typeof(IChildData).IsAssignableFrom(typeof(T)))
        {
            switch (args.Action)
            {
                // Moves keep membership unchanged, so parents stay as they are.
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Add:
                    _SetParent(args.NewItems, this);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    _SetParent(args.OldItems, null);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // For a replace, the new items get this set as parent and the old ones are
                    // detached.
                    _SetParent(args.NewItems, this);
                    _SetParent(args.OldItems, null);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset supplies no item lists, so every item still in the collection is
                    // re-parented; after a Clear the collection is empty and nothing is touched.
                    _SetParent(m_data, this);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // Raised after parenting, so handlers see items already linked to this set.
        CollectionChanged?.Invoke(this, args);
    }

    public override void Load(Stream stream)
    {
        // Emptying the collection first means items read from the stream do not mix with items
        // held before the load.
        m_data?.Clear();
        base.Load(stream);
    }

    public override object Clone()
    {
        return CloneDataSet(null);
    }
}
