using Common.Interfaces.Enums;
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Aud
{
    /// <summary>
    /// This interface represents a transducer on the audiometer, any headset or insert earphone.
    /// </summary>
    public interface ITransducer
    {
        /// <summary>
        /// Id joins the device serial and the transducer serial or name with a colon, so it is
        /// unique per device and transducer pair.
        /// </summary>
        string Id { get; } // The <Device Serial:XDUCER Serial> or <Device Serial:XDUCER Name>, where xducer serial is number
        TransducerType Type { get; }
        TransducerSubType SubType { get; }
        TransducerFlags Flags { get; }

        /// <summary>
        /// Name is an identifier for the transducer and does not change between code, application 
        /// and hardware version. e.g. "IP30" for a headphone or "ER3A" for a insert earphone.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The LongName identifies the transducer together with the
        /// transducer version, e.g. "IP30 (v 1.2)".
        /// </summary>
        string LongName { get; }

        /// <summary>
        /// The local (translated) name of the transducer (version invariant), e.g. "øvre ører" in Danish
        /// for over-the-ear headphone.
        /// </summary>
        string LocalName { get; }

        /// <summary>The short form of LocalName, for narrow places such as output buttons.</summary>
        string ShortLocalName { get; }

        /// <summary>
        /// The local (translated) name of the transducer (version invariant), e.g. "IP30, øvre ører" in Danish.
        /// </summary>
        string LongLocalName { get; }

        /// <summary>
        /// Gets the Identification of a parent transducer if this transducer has one or null if
        /// it does not have one. On the HTi330 headphones the PC bone conduction transducer 
        /// has a parent, which is the UD50 transducer.
        /// </summary>
        string ParentId { get; }

        /// <summary>
        /// Changing Standard changes which RETSPL, frequencies and couplers the parameterless
        /// lookups below return.
        /// </summary>
        AudStandard Standard { get; set; }

        /// <summary>
        /// Frequencies follows the selected Standard; use GetFrequencies to query another standard
        /// or all of them.
        /// </summary>
        IList<int> Frequencies { get; }
        int[] Impedances { get; }
        /// <summary>
        /// Impedance is null when the transducer has no single impedance; Impedances lists every
        /// value it supports.
        /// </summary>
        int? Impedance { get; }

        IList<ICoupler> Couplers { get; }
        /// <summary>
        /// Coupler should be one of Couplers for the current standard, since RETSPL lookups are
        /// keyed by coupler id.
        /// </summary>
        ICoupler Coupler { get; set; }

        /// <summary>
        /// Returns the maximum level allowed for a given transducer signal, frequency and mode
        /// </summary>
        double GetMaxLevel(SignalType signalType, int frequency, AudioMode audioMode = AudioMode.HL, AudStandard? audStandard = null);

        /// <summary>
        /// Returns the list of available frequencies for the selected standard if any, or all standards.
        /// </summary>
        IList<int> GetFrequencies(AudStandard? standard = null);

        /// <summary>
        /// Returns the list of available couplers for the selected standard if any, or all standards.
        /// </summary>
        IList<ICoupler> GetCouplers(AudStandard? standard = null);

        /// <summary>
        /// Return the reference equivalent threshold sound pressure LEVEL (RETSPL) reference 
        /// (predicted) according to the currently selected AudStandard. The RETSPL is the level required
        /// for normal hearing subjects.
        /// If interpolate is true, the RETSPL is interpolated, find the upper and lower frequencies and perform
        /// a linear interpolation.
        /// </summary>
        double GetRETSPL(SignalType signalType, int frequency, bool interpolate = true);

        /// <summary>
        /// Return the reference equivalent threshold sound pressure LEVEL (RETSPL) reference 
        /// (predicted) according to a given standard An RETSPL is the audiometric zero for a 
        /// transducer and standard type (Audiometer Standard).
        /// Remarks: The stored traceable RETSPL depends on the selected standard, so if a 
        /// standard is selected, the RETSPL returned should also be for that standard, however
        /// for backward compatible reasons the traceable hard coded standards will always to 
        /// check the Coupler.RESTSPL override value.
        /// If interpolate is true, the RETSPL is interpolated, find the upper and lower frequencies and perform
        /// a linear interpolation. If false, the request frequency must match exactly a tabulated data value.
        /// This is used in the standard calibration to ensure that the same frequency is used.
        /// </summary>
        double GetRETSPL(AudStandard standard, string couplerId, SignalType signalType, int frequency, bool interpolate = true);

        /// <summary>
        /// Returns the frequency response of the transducer for a given signal type, which is 
        /// what is returned by a call to GetRETSPL with interpolate = false, if the frequency matches 
        /// exactly an available frequency, otherwise 0 is returned.
        /// </summary>
        double GetSignalCorrection(SignalType signalType, int frequency);

        /// <summary>
        /// Returns the test correction, which is the additionally frequency response for the transducer
        /// in addition to those returned by GetRETSPL with interpolate=false, but not included in GetSignalCorrection above.
        /// </summary>
        double GetTestCorrection(SignalType signalType, int frequency);

        // Calibration
        bool IsCalibrated { get; }
        // Stores RETSPL delta for a specific instance of the transducer (subject).  If the transducer
        // has not been calibrated Calibration will be null, otherwise it contains RETSPL delta values
        // only (zero if no delta).
        // A calibration does not have to be full, i.e. specific frequencies for specific signaltypes,
        // and earsides. Hence it is not possible to query the ITransducerCalibration, use, the GetRETSPL directly, 
        // which will handle interpolation or returned delta value is 0, and the level is therefore not
        // calibrated.
        ITransducerCalibration Calibration { get; set; }

        /// <summary>
        /// Returns the calibrated level that would output a 70.0 dB system level output for the requested mode,
        /// if levelKey = null, then the calibration for the selected standard is considered, otherwise the calibration
        /// for a specific standard (ANSI, IEC, BIS) is returned.
        /// </summary>
        double? GetCalibrationLevel(int frequency, AudioMode audioMode = AudioMode.HL, string levelKey = null);

        /// <summary>
        /// Returns the full transducer calibration data (for all standards) for the transducer. if no calibration
        /// data is available, it returns null.
        /// </summary>
        IDictionary<string, IDictionary<int, double>> CalibrationLevels { get; }

        /// <summary>
        /// Returns the calibration correction (i.e. hear threshold deviation), which is what 
        /// is stored in the TransducerCalibration, i.e. the sum of what is returned by GetRETSPL 
        /// and GetTestCorrection, but note, GetCalibradetLevel does not use interpolation.
        /// </summary>
        double GetCalibrationCorrection(SignalType signalType, int frequency, IEnvironmentalConditions environment = null);

        /// <summary>
        /// Returns a calibration value at a given frequency for the current standard if calibrated or null if not.
        /// Obsolete: calibration level is now stored in TransducerCalibration.
        /// </summary>
        double? GetStandardCalibraton(SignalType signalType, int frequency);

        /// <summary>
        /// Returns a table of calibration values at standard frequencies in the <Frequency, Level> dictionary
        /// for all standards (IEC, ANSI, BIS), or null if not yet stored.
        /// </summary>
        IDictionary<SignalType, IDictionary<int, double>> StandardCalibration { get; }

        /// <summary>
        /// If true, it means that the transducer is in a calibration process where it is possible
        /// to recall a stored standard calibration curve.
        /// </summary>
        bool IsCalibrating { get; set; }

        /// <summary>
        /// Returns the EQ for speech for the transducer, null if none.
        /// </summary>
        IEqualization GetSpeechEqualization(SpeechEqType eqType);
    }
}
