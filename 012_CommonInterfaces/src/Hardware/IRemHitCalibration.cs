using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    public delegate void RemHitCalibrationChangedEvent(Earside earside, RemHitCalibrationType calType);

    public interface IRemHitCalibration
    {
        bool IsValid(Earside earside);
        string GetDeviceSerial(Earside earside);
        string GetSerial(Earside earside, RemHitCalibrationType calType);
        System.DateTime? GetCalibrationTime(Earside earside, RemHitCalibrationType calType);

        /// <summary>The calibration of each side: device serial and microphone data per calibration type.</summary>
        IDictionary<Earside, RemHitCalibrationData> Calibration { get; }

        /// <summary>Whether the device stores microphone serials.</summary>
        bool SupportSerial { get; }

        double GetCalValue(Earside earside, RemHitCalibrationType calType);
        bool SetCalValue(Earside earside, RemHitCalibrationType calType, double value);
        RemHitMicrophoneData GetData(Earside earside, RemHitCalibrationType calType);
        void SetData(Earside earside, RemHitCalibrationType calType, RemHitMicrophoneData data);
        void SetSerial(Earside earside, RemHitCalibrationType calType, string serial);
        void SetCalibrationTime(Earside earside, RemHitCalibrationType calType, DateTime? time);
        void SetDeviceSerial(Earside earside, string serial);

        /// <summary>Writes the sides' calibration to the device: null when there is nothing to write.</summary>
        bool? Save(Earside earside);

        bool Export(string path);
        bool Import(string path);

        event RemHitCalibrationChangedEvent CalibrationChanged;
    }

    /// <summary>The calibration of a REM device (probe and reference microphones, tubes).</summary>
    public interface IRemCalibration
    {
    }

    public enum RemHitCalibrationType
    {
        Undefined,
        Reference,
        Probe,
        Coupler,
        Tube,
        Speaker,
        Sweep,
        Ac,
        Bc,
        MicsDifference,
        CoilMicsDifference,
        SpeakerPressure,
        Mic,
        MicL,
        TubeL,
        Speaker_Deprecated
    }
}
