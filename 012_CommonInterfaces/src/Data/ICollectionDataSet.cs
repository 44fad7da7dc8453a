using System.Collections.Generic;
using System.Collections.Specialized;

namespace Common.Interfaces.Data
{
    /// <summary>
    /// A data set whose data is a collection of items.
    /// </summary>
    public interface ICollectionDataSet<T> : IDataSet, IEnumerable<T>, INotifyCollectionChanged
    {
    }
}
