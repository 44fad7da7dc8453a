using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Seldavex.MvvmTools.Collections.Interfaces
{
    /// <summary>
    /// A list that tells of its changes.
    /// </summary>
    public interface IObservableCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }
}
