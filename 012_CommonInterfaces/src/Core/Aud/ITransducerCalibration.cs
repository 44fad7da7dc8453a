using Common.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Aud
{
    /// <summary>
    /// Contains a calibration for a transducer. Note: it is also necessary to store the measureing device id
    /// and setup id with the calibration.
    /// </summary>
    public interface ITransducerCalibration : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Gets or sets the version string. This is the version of the transducer calibration schema, not the transducer.
        /// </summary>
        string Version { get; set; }

        /// <summary>
        /// Gets or sets the transducer identifier.
        /// </summary>
        string TransducerId { get; set; }

        /// <summary>
        /// Gets or sets the measurement hardware identifier.
        /// </summary>
        string HardwareId { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the transducer for an earside.
        /// </summary>
        string GetSerial(Earside earside);
        /// <summary>
        /// An earside has its own serial, so left and right can be different physical transducers.
        /// </summary>
        void SetSerial(Earside earside, string serial);

        /// <summary>
        /// Gets or sets the serial number of the measurement device.
        /// </summary>
        string GetDeviceSerial(Earside earside);
        /// <summary>
        /// The measuring device serial is also stored per earside, because each side may have been
        /// measured on a different device.
        /// </summary>
        void SetDeviceSerial(Earside earside, string serial);

        /// <summary>
        /// Gets or sets the calibration time for an earside. If the time was never set, the DateTime value returned
        /// will be of DateTime.MinValue.
        /// NOTE: not necessarily intialized with the current time, instead it marks the latest time
        /// that any parameter change. On Save time is always set to current time.
        /// </summary>
        DateTime GetTime(Earside earside);
        /// <summary>
        /// Without an earside, GetTime returns the time across all earsides; DateTime.MinValue
        /// means no time was ever set.
        /// </summary>
        DateTime GetTime();
        /// <summary>
        /// Setting the time does not save it; Save always overwrites it with the current time.
        /// </summary>
        void SetTime(Earside earside, DateTime calibrationTime);

        /// <summary>
        /// Gets or sets the standard for this calibration.
        /// </summary>
        AudStandard Standard { get; set; }

        /// <summary>
        /// Warnings

        /// </summary>
        bool HasBeenWarned { get; set; }
        /// <summary>
        /// HasBeenWarnedInSession is read-only and is separate from the settable HasBeenWarned, so
        /// a warning can be shown again in a later session.
        /// </summary>
        bool HasBeenWarnedInSession { get; }
        /// <summary>
        /// LastWarningTime is null when no warning has been recorded.
        /// </summary>
        DateTime? LastWarningTime { get; }

        /// <summary>
        /// Returns true if transducer has been calibrated.
        /// </summary>
        bool IsCalibrated();

        /// <summary>
        /// Returns true if transducer has been calibrated for a specific earside or signal type. NOTE: even if
        /// true it still does not mean that tabulated frequency data will contain entries.
        /// </summary>
        bool IsCalibrated(Earside earside, SignalType signal = SignalType.Tone);

        /// <summary>
        /// Returns true if the transducer has been calibrated for a exact signal, earside and frequency.
        /// </summary>
        bool IsCalibrated(Earside earside, SignalType signal, int frequency);

        /// <summary>
        /// Returns true if the calibration is valid, given a calibration period (defined as number of
        /// months) and a grace period (number of days). If the calibration has expired and has expired 
        /// longer than the grace period, no grace period is used.
        /// NOTE: this method will return true if no calibration period was defined.
        /// </summary>
        bool IsCalibrationValid(int calibrationPeriodInMonths, int gracePeriodInDays);

        /// <summary>
        /// Gets or sets the impedance the transducer was calibrated at.
        /// </summary>
        int? Impedance { get; set; }

        /// <summary>
        /// Gets or sets the coupler ID the transducer was calibrated with.
        /// </summary>
        string CouplerId { get; set; }

        /// <summary>
        /// Gets or sets the norm coupler ID the transducer was calibrated with.
        /// </summary>
        string NormCouplerId { get; set; }

        /// <summary>
        /// Get the environmental conditions this transducer was calibrated with.
        /// </summary>
        IEnvironmentalConditions GetEnvironment(Earside earside, bool autoCreate = false);

        /// <summary>
        /// Set the environmental condition this transducer was calibrated with.
        /// </summary>
        void SetEnvironment(Earside earside, IEnvironmentalConditions environment);

        /// <summary>
        /// Gets or sets the calibration notes for this calibration.
        /// </summary>
        ICalibrationNotes CalibrationNotes { get; set; }

        /// <summary>
        /// Returns a list of all the closest calibrated frequency to the requested frequency.
        /// For instance PTA4 -> 500, 1000, 2000, 4000 will be returned. Hence if a value is not returned
        /// the interpolation will not work.
        /// </summary>
        IList<int> GetCalibratedFrequencies(Earside earside, SignalType signal);

        /// <summary>
        /// Gets the calibration value for a signal, earside, frequency. Note that this value does not
        /// include IEC698 including any uncertainty. Hence it is the same value as FreeFieldCorrect uses
        /// when performing its computation. Hence it is NOT the gain of HugFieldGain
        /// If approximate = true, non exact frequencies may be searched if the exact one is not found.
        /// </summary>
        double? GetLevel(Earside earside, SignalType signal, int frequency, bool approximate = true);

        /// <summary>
        /// Sets the calibration value for a signal, earside, frequency. Note that this value does not
        /// include IEC698 including any uncertainty. Hence it is the same value as FreeFieldCorrect uses
        /// when performing its computation. Hence it is NOT the gain of HugFieldGain.
        /// </summary>
        void SetLevel(Earside earside, SignalType signal, int frequency, double? calibrationValue);

        /// <summary>
        /// Gets the calibration value for a signal, earside, frequency. Note that this value does not
        /// include IEC698 including any uncertainty. Hence it is the same value as FreeFieldCorrect uses
        /// when performing its computation. Hence it is NOT the gain of HugFieldGain.
        /// </summary>
        double? TryGetLevel(Earside earside, SignalType signal, int frequency);

        /// <summary>
        /// Clears the calibration for a paticular earside and signal type, i.e. clears all frequencies. If this
        /// is not the intention and only want to clear a specific earside and signal type and retain the rest,
        /// pass null for that parameter.
        /// </summary>
        void Clear(Earside earside = Earside.Both, SignalType signal = SignalType.None);

        /// <summary>
        /// Trims the calibration of an exact specified frequency list.
        /// </summary>
        void Trim(IList<int> allowedFrequencies, Earside earside = Earside.Both, SignalType signal = SignalType.None);

        /// <summary>
        /// Prepares a TransducerCalibration for being saved, i.e. used to seal / freeze the calibration in a 
        /// external way or confed it with a licensing scheme. This method must be called prior to Save.
        /// </summary>
        bool PrepareSave(IAudiometerCalibrationStorage storage);

        /// <summary>
        /// Save the TransducerCalibration into a storage.
        /// </summary>
        bool Save(IAudiometerCalibrationStorage storage);

        /// <summary>
        /// Exports the calibration to an audiometer calibration file (acf).
        /// </summary>
        void Export(string path);

        /// <summary>
        /// Imports the calibration from an audiometer calibration file (acf).
        /// </summary>
        bool Import(string path);

        /// <summary>
        /// Serializes the calibration to a byte stream.
        /// </summary>
        byte[] ToBinary();

        /// <summary>
        /// Deserializes the calibration from a byte stream.
        /// </summary>
        bool FromBinary(byte[] data);

        /// <summary>
        /// Compare implementation to improve performance over using System.Reflaction.Binding (much slower).
        /// </summary>
        bool Equals(ITransducerCalibration tc);
    }
}
