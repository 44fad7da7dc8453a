using System;
using System.Collections.Generic;

namespace Seldavex.MvvmTools.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>Inserts the item before the first one that sorts after it, so a sorted list stays sorted.</summary>
        public static void AddSorted<T>(this IList<T> list, T item) where T : IComparable<T>
        {
            int index = 0;
            while (index < list.Count && list[index].CompareTo(item) <= 0)
                index++;
            list.Insert(index, item);
        }

        /// <summary>Removes every item that matches, one by one (each removal raises its own change event); returns how many</summary>
        public static int RemoveAll<T>(this IList<T> list, Func<T, bool> match)
        {
            int removed = 0;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (!match(list[i]))
                    continue;
                list.RemoveAt(i);
                removed++;
            }
            return removed;
        }

        /// <summary>Adds the items at the end, one by one</summary>
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
                list.Add(item);
        }

        /// <summary>Runs the action for each item</summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }
    }
}
