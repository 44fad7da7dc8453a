using System;
using System.Collections.Specialized;

namespace Seldavex.MvvmTools.Collections
{
    public static class WeakCollectionChangeExtensions
    {
        /// <summary>
        /// Listens to CollectionChanged without the collection keeping the handler's object alive.
        /// </summary>
        public static void AddWeakCollectionChangeHandler(this INotifyCollectionChanged collection, NotifyCollectionChangedEventHandler handler)
        {
            // Same object and method, so the weak event manager holds the handler's own object.
            var weakHandler = (EventHandler<NotifyCollectionChangedEventArgs>)Delegate.CreateDelegate(
                typeof(EventHandler<NotifyCollectionChangedEventArgs>), handler.Target, handler.Method);
            CollectionChangedEventManager.AddHandler(collection, weakHandler);
        }

        /// <summary>
        /// Stops a handler added by <see cref="AddWeakCollectionChangeHandler"/>.
        /// </summary>
        public static void RemoveWeakCollectionChangeHandler(this INotifyCollectionChanged collection, NotifyCollectionChangedEventHandler handler)
        {
            var weakHandler = (EventHandler<NotifyCollectionChangedEventArgs>)Delegate.CreateDelegate(
                typeof(EventHandler<NotifyCollectionChangedEventArgs>), handler.Target, handler.Method);
            CollectionChangedEventManager.RemoveHandler(collection, weakHandler);
        }
    }
}
