using Common.Interfaces.Enums;
using System;
using System.ComponentModel;

namespace Common.Interfaces.Data
{
    /// <summary>
    /// Stored measurement data with version, test id, session and calibration date.
    /// </summary>
    public interface IDataSet : IObservableData, IData, INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Nullable so a serialized data set can be missing its version.
        /// </summary>
        int? Version { get; } // This member can be null when serialized.
        TestId TestId { get; }
        DateTime? CalibrationDate { get; }  // This member can be null when serialized.
        ISession Session { get; set; }
        object DatabaseKey { get; }
        bool IsReadOnly { get; set; }
        void Clear();
        /// <summary>
        /// oldest defaults to false. Passing true asks for the oldest calibration date.
        /// </summary>
        DateTime? GetCalibrationDate(bool oldest = false);
    }

    /// <summary>
    /// Typed data set. Modify Data in place rather than assigning a new object, as the remark below
    /// requires.
    /// </summary>
    public interface IDataSet<T> : IDataSet
    {
        /// <summary> Data should be a class implementing INotifyPropertyChanged, any changes includs change of data, do not replace the data!!!</summary>
        T Data { get; set; }
    }
}
