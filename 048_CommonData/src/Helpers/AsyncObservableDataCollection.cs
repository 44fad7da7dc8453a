/*
 * Wraps an AsyncObservableCollection of data items so the collection can be bound from several
 * threads. It also tracks HasData, HasNewData and IsModified for the collection and its items.
 * Writes are sent through the dispatcher and run under a lock that WPF bindings share, while reads
 * take that lock directly. Item PropertyChanged handlers are attached and detached as items come
 * and go. Those handlers and the collection's change handler feed the three flags, and HasNewData
 * and IsModified read through to, and push down into, any items that are themselves
 * IObservableData.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using Common.Interfaces.Data;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

using Newtonsoft.Json;

#endregion

namespace Common.Data.Helpers
{
	[JsonObject]
	public class AsyncObservableDataCollection<T> : AsyncPropertyChangeHelper, IObservableCollection<T>, ISuppressableNotifications, IObservableData, ICloneable where T : class, IData
	{
		#region Private Fields

		private bool m_hasData;
		private bool m_hasNewData;
		private bool m_isModified;
		private bool m_isReadOnly;

		/// <summary>
		/// Guards every read and write of m_collection here, and is the lock WPF bindings take, as
		/// registered in the constructors.
		/// </summary>
		private readonly object m_lock;

		private readonly AsyncObservableCollection<T> m_collection = null;

		private readonly Dispatcher m_dispatcher;

		#endregion

		#region Constructors

		public AsyncObservableDataCollection()
		{
			m_lock = new object();

			// Registering the lock tells WPF to take m_lock whenever a bound view touches this
			// collection, so changes raised off the UI thread are allowed.
			BindingOperations.EnableCollectionSynchronization(this, m_lock);

			m_collection = new AsyncObservableCollection<T>();
			m_collection.CollectionChanged += OnCollectionChangedEvent;

			// Without a running application, the dispatcher of the constructing thread is used, so
			// that thread becomes the one writes are marshalled to.
			m_dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
		}

		public AsyncObservableDataCollection(Dispatcher dispatcher) : base(dispatcher)
		{
			m_lock = new object();

			BindingOperations.EnableCollectionSynchronization(this, m_lock);

			m_collection = new AsyncObservableCollection<T>(dispatcher);
			m_collection.CollectionChanged += OnCollectionChangedEvent;

			// A null dispatcher argument falls back the same way as the default constructor.
			m_dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
		}

		#endregion

		#region Public Properties

		[JsonIgnore]
		public bool HasData
		{
			// The getter always reflects the live count; the setter only stores the value and
			// raises the notification.
			get { return m_collection.Count != 0; }
			private set { SetProperty(value, ref m_hasData); }
		}

		[JsonIgnore]
		public bool HasNewData
		{
			// True when this collection's own flag is set or any item reports new data, so a
			// single changed child makes the whole collection read as having new data.
			get
			{
				if (m_hasNewData)
					return true;

				lock (m_lock)
				{
					// check for any children having new data as well
					if (m_collection?.Count != 0)
					{
						// Only the first item is type-checked; the loop then treats every item as
						// IObservableData.
						if (m_collection[0] is IObservableData)
						{
							foreach (T item in m_collection)
							{
								IObservableData observable = item as IObservableData;
								if (observable.HasNewData)
									return true;
							}
						}
					}
				}

				return false;
			}
			set
			{
				// Returning on an unchanged value keeps the push to the children and the
				// notification from repeating.
				if (value == m_hasNewData)
					return;

				m_hasNewData = value;
				lock (m_lock)
				{
					// pass the value on to all children as well.
					if (m_collection?.Count != 0)
					{
						if (m_collection[0] is IObservableData)
						{
							foreach (T item in m_collection)
							{
								IObservableData observable = item as IObservableData;
								observable.HasNewData = value;
							}
						}
					}
				}

				OnPropertyChanged();
			}
		}

		[JsonIgnore]
		public bool IsModified
		{
			get
			{
				// Same read-through as HasNewData: a modified child makes the collection read as
				// modified.
				if (m_isModified)
					return true;

				lock (m_lock)
				{
					// check for any children having modifications as well
					if (m_collection?.Count != 0)
					{
						if (m_collection[0] is IObservableData)
						{
							foreach (T item in m_collection)
							{
								IObservableData observable = item as IObservableData;
								if (observable.IsModified)
									return true;
							}
						}
					}
				}

				return false;
			}
			set
			{
				if (value == m_isModified)
					return;

				m_isModified = value;
				lock (m_lock)
				{
					// pass the value on to all children as well.
					if (m_collection?.Count != 0)
					{
						if (m_collection[0] is IObservableData)
						{
							foreach (T item in m_collection)
							{
								IObservableData observable = item as IObservableData;
								observable.IsModified = value;
							}
						}
					}
				}
				// Marking a non-empty collection modified also marks it as having new data; for an
				// empty one, HasNewData is set to false.
				if (m_isModified)
					HasNewData = HasData;
				OnPropertyChanged();
			}
		}

		[JsonIgnore]
		public bool IsReadOnly
		{
			get { return m_isReadOnly; }
			set { SetProperty(value, ref m_isReadOnly); }
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Keeps one PropertyChanged subscription per current item, then recomputes the flags and
		/// forwards the event to outside listeners and to the virtual hook.
		/// </summary>
		private void OnCollectionChangedEvent(object sender, NotifyCollectionChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Removing before adding leaves exactly one subscription even if an item was
					// already hooked.
					foreach (T item in args.NewItems)
					{
						(item as INotifyPropertyChanged).PropertyChanged -= OnItemPropertyChangedEvent;
						(item as INotifyPropertyChanged).PropertyChanged += OnItemPropertyChangedEvent;
					}
					OnPropertyChanged(nameof(Count));
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (T item in args.OldItems)
					{
						(item as INotifyPropertyChanged).PropertyChanged -= OnItemPropertyChangedEvent;
					}
					OnPropertyChanged(nameof(Count));
					break;
				case NotifyCollectionChangedAction.Replace:
					foreach (T item in args.OldItems)
					{
						(item as INotifyPropertyChanged).PropertyChanged -= OnItemPropertyChangedEvent;
					}
					foreach (T item in args.NewItems)
					{
						(item as INotifyPropertyChanged).PropertyChanged -= OnItemPropertyChangedEvent;
						(item as INotifyPropertyChanged).PropertyChanged += OnItemPropertyChangedEvent;
					}
					break;
				case NotifyCollectionChangedAction.Move:
					break;
				case NotifyCollectionChangedAction.Reset:
					// A reset carries no item lists, so every item still in the collection is
					// re-hooked instead.
					foreach (T item in m_collection)
					{
						(item as INotifyPropertyChanged).PropertyChanged -= OnItemPropertyChangedEvent;
						(item as INotifyPropertyChanged).PropertyChanged += OnItemPropertyChangedEvent;
					}
					OnPropertyChanged(nameof(Count));
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			HasData = Count != 0;
			// IsModified is assigned first; any structural change to a non-empty collection leaves
			// both flags true, and an emptied collection leaves both false.
			HasNewData = IsModified = HasData;
			CollectionChanged?.Invoke(this, args);
			OnCollectionChanged(this, args);
		}

		/// <summary>
		/// Turns an item's property change into the collection's flags: HasData is re-raised, a
		/// child's true HasNewData or IsModified is copied up, and any other property marks the
		/// collection modified. An item that implements IIgnorableObservableData and returns true
		/// for the name is skipped.
		/// </summary>
		private void OnItemPropertyChangedEvent(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(HasData):
					OnPropertyChanged(args.PropertyName);
					break;
				case nameof(HasNewData):
					if (sender is IObservableData observableData && observableData.HasNewData &&
						(observableData as IIgnorableObservableData)?.IgnoreDataObservableProperty(args.PropertyName) != true)
						HasNewData = true;
					break;
				case nameof(IsModified):
					if (sender is IObservableData observableData2 && observableData2.IsModified &&
						(observableData2 as IIgnorableObservableData)?.IgnoreDataObservableProperty(args.PropertyName) != true)
						IsModified = true;
					break;
				default:
					if ((sender as IIgnorableObservableData)?.IgnoreDataObservableProperty(args.PropertyName) != true)
						IsModified = true;
					break;
			}

			OnItemPropertyChanged((T) sender, args);
		}

		#endregion

		#region Protected Methods

		protected virtual void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) { }

		protected virtual void OnItemPropertyChanged(T sender, PropertyChangedEventArgs args) { }

		#endregion

		#region ICollection Members

		public void Add(T item)
		{
			// Add, Insert, RemoveAt, Remove and Clear all run on the dispatcher thread under
			// m_lock, via ExecuteOnSyncContext.
			ExecuteOnSyncContext(() => { m_collection?.Add(item); });
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			lock (m_lock)
			{
				m_collection?.CopyTo(array, arrayIndex);
			}
		}

		public bool Remove(T item)
		{
			bool retCode = false;
			// The call blocks until the action has run, so retCode holds the real result when
			// returned.
			ExecuteOnSyncContext(() =>
			{
				retCode = m_collection?.Remove(item) ?? false;
			});

			return retCode;
		}

		#endregion

		#region IList Members

		public int IndexOf(T item)
		{
			lock (m_lock)
			{
				return m_collection?.IndexOf(item) ?? -1;
			}
		}

		public void Insert(int index, T item)
		{
			ExecuteOnSyncContext(() => { m_collection?.Insert(index, item); });
		}

		public void RemoveAt(int index)
		{
			ExecuteOnSyncContext(() => { m_collection?.RemoveAt(index); });
		}

		[JsonIgnore]
		public T this[int index]
		{
			get
			{
				lock (m_lock)
				{
					return m_collection?[index];
				}
			}
			set
			{
				lock (m_lock)
				{
					if (m_collection == null)
						return;

					m_collection[index] = value;
				}
			}
		}

		/// <summary>
		/// Detaches the item handlers before clearing, then resets all three flags directly instead
		/// of relying on the change event; an empty collection is left as it is.
		/// </summary>
		public void Clear()
		{
			ExecuteOnSyncContext(() =>
			{
				if (m_collection?.Count == 0)
					return;
				foreach (T item in m_collection)
				{
					(item as INotifyPropertyChanged).PropertyChanged -= OnItemPropertyChangedEvent;
				}

				m_collection.Clear();
				HasData = false;
				HasNewData = false;
				IsModified = false;
			});
		}

		#endregion

		#region IEnumerable Members

		public bool Contains(T item)
		{
			lock (m_lock)
			{
				return m_collection?.Contains(item) ?? false;
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_collection.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IAsyncObservableCollection Interface Properties and Methods

		/// <summary>
		/// The only member here written to JSON; the flags and the dispatcher are ignored, so the
		/// serialized form is the item list.
		/// </summary>
		[CloneIgnore]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 1)]
		public AsyncObservableCollection<T> Collection { get { return m_collection; } }

		/// <summary>
		///     Public property for accessing the observable collection's count in a thread safe manner.
		/// </summary>
		[JsonIgnore]
		public int Count
		{
			get
			{
				lock (m_lock)
				{
					return m_collection?.Count ?? 0;
				}
			}
		}

		[JsonIgnore]
		public Dispatcher Dispatcher { get { return m_dispatcher; } }

		private void ExecuteOnSyncContext(Action action)
		{
			// On the dispatcher's thread, or with no dispatcher, the action runs inline; otherwise
			// it is invoked synchronously at Send priority, and the lock is taken on the
			// dispatcher thread in both cases.
			if (Dispatcher?.CheckAccess() ?? true)
			{
				lock (m_lock)
				{
					action?.Invoke();
				}
			}
			else
			{
				Dispatcher?.Invoke(DispatcherPriority.Send, (Action)(() =>
				{
					lock (m_lock)
					{
						action?.Invoke();
					}
				}));
			}
		}

		/// <summary>
		///     Suppresses notifications.
		/// </summary>
		/// <param name="suppress">True to suppress, False to not.</param>
		/// <param name="resetOnEnable">True to reset when done suppressing</param>
		public void SuppressNotifications(bool suppress, bool resetOnEnable = true)
		{
			// Suppression itself is left to the inner collection; this class only re-hooks items
			// afterwards.
			m_collection?.SuppressNotifications(suppress, resetOnEnable);

			// need to capture new notifications once notifications are no longer suppressed.
			if (suppress == false && NotificationsSuppressed() == false && resetOnEnable == false)
			{
				// When notifications resume without a reset, every item is hooked directly, the
				// same way as the Reset branch, removing first so none is hooked twice.
				foreach (T item in m_collection)
				{
					(item as INotifyPropertyChanged).PropertyChanged -= OnItemPropertyChangedEvent;
					(item as INotifyPropertyChanged).PropertyChanged += OnItemPropertyChangedEvent;
				}
			}
		}

		/// <summary>
		///     Returns if the CollectionChanged notification is suppressed.
		/// </summary>
		public bool NotificationsSuppressed()
		{
			return m_collection?.NotificationsSuppressed() ?? false;
		}

		/// <summary>
		/// Items must implement ICloneable. They are copied under the lock and added to the new
		/// collection outside it, with notifications off during the adds.
		/// </summary>
		public virtual object Clone()
		{
			AsyncObservableDataCollection<T> newCollection;
			List<T> clonedItems = new List<T>();
			lock (m_lock)
			{
				newCollection = (AsyncObservableDataCollection<T>)CloneHelper.CloneObject(this);
				if (m_collection != null && m_collection.Count != 0)
				{
					foreach (T item in m_collection)
						clonedItems.Add((T)((ICloneable)item).Clone());
				}
			}

			if (clonedItems.Count != 0)
			{
				newCollection.SuppressNotifications(true);
				foreach (T item in clonedItems)
					newCollection.Add(item);
				// Resuming with resetOnEnable false makes SuppressNotifications hook every added
				// item's handler.
				newCollection.SuppressNotifications(false,false);
			}

			return newCollection;
		}

		#endregion

		#region Observable Collection Implementation

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		///     Public event to notify listening clients that a property value for this class has changed.
		/// </summary>
		/// <param name="propertyName">The name of the property that has changed.</param>
		/// <remarks>Sets the class changed flag to indicate that some property has changed.</remarks>
		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Any other property raised through here marks the collection modified; the four flag
			// and count names are excluded so setting a flag does not set IsModified again.
			if (propertyName != nameof(HasData) &&
				propertyName != nameof(HasNewData) &&
				propertyName != nameof(IsModified) &&
				propertyName != nameof(Count))
				IsModified = true;

			base.OnPropertyChanged(propertyName);
		}

		#endregion
	}
}
