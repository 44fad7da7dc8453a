using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System.Collections.Generic;
using System.ComponentModel;
using Seldavex.MvvmTools.Collections.Interfaces;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Newtonsoft.Json;

namespace Common.Interfaces.Core.Aud
{
    /// <summary>
    /// The TransducerManager holds a list of all transducers available for the software.
    /// </summary>
    public interface ITransducerManager
    {
        /// <summary>
        /// Returns all transducers available to the audiometer.
        /// </summary>
        IObservableCollection<ITransducer> Transducers { get; }

        /// <summary>
        /// Returns a specific transducer by unqiue identifier, or null if not found.
        /// </summary>
        ITransducer FindTransducer(string Id);

        /// <summary>
        /// OutputMap maps each output to its transducer; GetTransducer(OutputType) is a lookup into
        /// it.
        /// </summary>
        ITransducerOutputMap OutputMap { get; }

        /// <summary>
        /// Hardware is settable, so the transducer list can change when a different device is
        /// attached.
        /// </summary>
        IHardware Hardware { get; set; }

        /// <summary>
        /// Couplers holds all known couplers; each transducer exposes the subset it supports.
        /// </summary>
        IList<ICoupler> Couplers { get; }

        /// <summary>
        /// Returns the transducer connected to a paticular output.
        /// </summary>
        ITransducer GetTransducer(OutputType output);

        /// <summary>
        /// Returns the transducer of that type.
        /// </summary>
        ITransducer GetTransducer(TransducerType output);

        /// <summary>
        /// Gets or sets the active standard.
        /// </summary>
        AudStandard Standard { get; set; }

        /// <summary>
        /// Returns the calibration storage interface.
        /// </summary>
        IAudiometerCalibrationStorage CalibrationStorage { get; }

        /// <summary>
        /// Creates a transducer of the given type, subtype and flags only if an existing one of the same 
        /// type, subtype and flags does not exist.
        /// Recommended Id/name templates are
        ///  - "UD23:Matthai-Clark AD402L"
        ///  - "QD10:Matthai-Clark P29"
        /// </summary>
        ITransducer CreateTransducer(string id, TransducerType type, TransducerSubType subType, TransducerFlags flags = TransducerFlags.None);

        /// <summary>
        /// Imports all available calibrations into the transducers.
        /// </summary>
        bool ImportCalibration(string path = null);

        /// <summary>
        /// Exports the calibrations to an audiometer calibration file (zip).
        /// </summary>
        bool ExportCalibration(ITransducer transducer, string path = null);

        /// <summary>
        /// Saves a calibration for a given transducer.
        /// </summary>
        void SaveCalibration(ITransducerCalibration calibration);

        /// <summary>
        /// Deletes a transducer from the library.
        /// </summary>
        void DeleteCalibration(ITransducerCalibration calibration);

    }
    /// <summary>
    /// The output map can be persisted on its own in binary form or as a file, separately from the
    /// transducer calibrations.
    /// </summary>
    public interface ITransducerOutputMap : INotifyPropertyChanged
    {
        /// <summary>
        /// Mapping between output typs and transducer.
        /// </summary>
        IDictionary<OutputType, ITransducer> OutputMap { get; }

        /// <summary>
        /// FromBinary and Import return false when the data cannot be read; treat the map as
        /// unchanged in that case.
        /// </summary>
        byte[] ToBinary();
        bool FromBinary(byte[] data);
        void Export(string path);
        bool Import(string path);
    }
}
