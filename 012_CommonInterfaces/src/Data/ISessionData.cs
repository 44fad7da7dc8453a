/*
 * Describes a session's metadata as an observable sequence of IDataSet items, plus its module, ear
 * side, version, device name and serial, client and dates. ModuleId, Earside, Description and
 * CalibrationDate are read-only, and the rest can be set.
 */
using System;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.Data
{
    public interface ISessionData : IObservableEnumerable<IDataSet>, IObservableData
    {
        ModuleId ModuleId { get; }
        Earside Earside { get; }
        Version Version { get; set; }
        string Description { get; }
        DateTime CreationDate { get; set; }
        string DeviceName { get; set; }
        string DeviceSerial { get; set; }
        DateTime? CalibrationDate { get; }
        IClient Client { get; set; }
        DateTime? Group { get; set; }
    }
}
