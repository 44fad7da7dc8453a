using System.Collections.Generic;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// An observable collection that raises its events at once on the thread that changed it.
    /// </summary>
    public class SynchronousObservableCollection<T> : ObservableCollection<T>
    {
        public SynchronousObservableCollection()
        {
        }

        public SynchronousObservableCollection(IEnumerable<T> items) : base(items)
        {
        }
    }
}
