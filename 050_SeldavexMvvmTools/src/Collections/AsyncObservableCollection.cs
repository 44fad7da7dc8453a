using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// An observable collection that may be changed from any thread: its events are raised on the
    /// synchronization context (the UI thread) it was created on, when there is one.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>, ISuppressableNotifications
    {
        private readonly SynchronizationContext m_context = SynchronizationContext.Current;
        private int m_suppressed;

        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>
        /// Raises its events on the thread of <paramref name="dispatcher"/>.
        /// </summary>
        public AsyncObservableCollection(Dispatcher dispatcher)
        {
            if (dispatcher != null)
                m_context = new DispatcherSynchronizationContext(dispatcher);
        }

        /// <summary>
        /// Holds back CollectionChanged while suppressed (calls nest); the last release raises one
        /// Reset when resetOnEnable.
        /// </summary>
        public void SuppressNotifications(bool suppress, bool resetOnEnable = true)
        {
            if (suppress)
            {
                m_suppressed++;
                return;
            }
            if (m_suppressed == 0)
                return;
            if (--m_suppressed == 0 && resetOnEnable)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool NotificationsSuppressed() => m_suppressed > 0;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (m_suppressed > 0)
                return;
            if (m_context == null || SynchronizationContext.Current == m_context)
                base.OnCollectionChanged(e);
            else
                m_context.Send(_ => base.OnCollectionChanged(e), null);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (m_context == null || SynchronizationContext.Current == m_context)
                base.OnPropertyChanged(e);
            else
                m_context.Send(_ => base.OnPropertyChanged(e), null);
        }

        /// <summary>
        /// For a derived collection's own properties, as in PropertyChangeHelper.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected bool SetProperty<TValue>(TValue value, ref TValue field, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>
    /// An <see cref="AsyncObservableCollection{T}"/> that keeps its items in ascending order: each
    /// item goes in before the first larger one.
    /// </summary>
    public class AsyncOrderedObservableCollection<T> : AsyncObservableCollection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            var comparer = Comparer<T>.Default;
            index = 0;
            while (index < Count && comparer.Compare(this[index], item) <= 0)
                index++;
            base.InsertItem(index, item);
        }
    }
}
