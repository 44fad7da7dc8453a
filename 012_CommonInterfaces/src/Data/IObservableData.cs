/*
 * Combines IData with change notification and flags for having data, having new data and being
 * modified.
 */
using System.ComponentModel;

namespace Common.Interfaces.Data
{
    public interface IObservableData : IData, INotifyPropertyChanged
    {
        bool HasData { get; }
        bool HasNewData { get; set; }
        bool IsModified { get; set; }
    }
}
