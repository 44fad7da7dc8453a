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
        private readonly Dispatcher m_dispatcher;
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
            m_dispatcher = dispatcher;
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
            Raise(() => base.OnCollectionChanged(e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            Raise(() => base.OnPropertyChanged(e));
        }

        /// <summary>
        /// On the dispatcher's thread (as 048's AsyncObservableDataCollection marshals its changes),
        /// else in the synchronization context the collection was made in.
        /// </summary>
        private void Raise(System.Action raise)
        {
            if (m_dispatcher != null ? m_dispatcher.CheckAccess() : m_context == null || SynchronizationContext.Current == m_context)
                raise();
            else if (m_dispatcher != null)
                m_dispatcher.Invoke(DispatcherPriority.Send, raise);
            else
                m_context.Send(_ => raise(), null);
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
