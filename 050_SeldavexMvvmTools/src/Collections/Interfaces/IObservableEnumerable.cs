using System.Collections.Generic;
using System.Collections.Specialized;

namespace Seldavex.MvvmTools.Collections.Interfaces
{
    /// <summary>
    /// A sequence that tells of its changes.
    /// </summary>
    public interface IObservableEnumerable<T> : IEnumerable<T>, INotifyCollectionChanged
    {
    }
}
