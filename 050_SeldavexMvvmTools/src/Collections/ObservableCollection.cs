using System.Collections.Generic;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// The framework's observable collection behind <see cref="IObservableCollection{T}"/>, with
    /// AddRange.
    /// </summary>
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, IObservableCollection<T>
    {
        public ObservableCollection()
        {
        }

        public ObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>Adds the items one by one, each raising its own change event</summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }

        /// <summary>
        /// Makes the collection hold the given items: items no longer there are removed, new ones
        /// added, the rest stay.
        /// </summary>
        public void Update(IEnumerable<T> items)
        {
            var list = new List<T>(items ?? new T[0]);
            for (var i = Count - 1; i >= 0; i--)
                if (!list.Contains(this[i]))
                    RemoveAt(i);
            foreach (var item in list)
                if (!Contains(item))
                    Add(item);
        }
    }
}
