using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.Interfaces.Hardware
{
    /// <summary>Extensions to manage the state of a <see cref="ProgressState"/></summary>
    public static class ProgressStateExtensions
    {
        /// <summary>Helper to test the state for an error</summary>
        public static bool IsError(this ProgressState state)
        {
            return (state == ProgressState.ComunicationError ||
                    state == ProgressState.WriteError ||
                    state == ProgressState.ConnectionError);
        }
    }

    /// <summary>class to decribe the format of a playbackdevice output.</summary>
    public class AudioFormat
    {
        public int SampleRate { get; set; }
        public int Channels { get; set; }
        public int BitsPerSample { get; set; }
    }

    /// <summary>
    /// Exchange structure for the CHImeasData based Calibration value
    /// </summary>
    public class RemHitMicrophoneData : ICloneable
    {
        /// <summary>
        /// Serial number of the hit's microphone
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// Time in UTC when the calibration was done
        /// </summary>
        public DateTime? CalibrationTime { get; set; }
        /// <summary>
        /// Raw uncalibrated value that was measured read from the CHImeasdata via USBIF command.
        /// To Calculate the microphone calibration value measure the real SPL with a measurement microphone while the Hit is playing and take the difference between the SPL and the Value
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Value is compared with ==, so two NaN values make otherwise equal records unequal.
        /// </summary>
        public override bool Equals(object o)
        {
            RemHitMicrophoneData t = o as RemHitMicrophoneData;
            return t != null &&
                   Equals(Serial, t.Serial) &&
                   Equals(CalibrationTime, t.CalibrationTime) &&
                   Value == t.Value;
        }

        /// <summary>
        /// Uses the same three fields as Equals, which keeps equal objects hashing alike.
        /// </summary>
        public override int GetHashCode() => (Serial, CalibrationTime, Value).GetHashCode();

        public RemHitMicrophoneData MakeClone()
        {
            return new RemHitMicrophoneData
            {
                Serial = Serial,
                CalibrationTime = CalibrationTime,
                Value = Value,
            };
        }

        public object Clone()
        {
            return MakeClone();
        }
    }

    /// <summary>
    /// Exchange structure for the CHImeasData based entire calibration value
    /// </summary>
    public class RemHitCalibrationData
    {
        /// <summary>
        /// Hit's serial number
        /// </summary>
        public string DeviceSerial { get; set; }

        /// <summary>
        /// Uncalibrated measurement value per Mic or Coupler input
        /// </summary>
        public IDictionary<RemHitCalibrationType, RemHitMicrophoneData> Data { get; set; } = new Dictionary<RemHitCalibrationType, RemHitMicrophoneData>();

        /// <summary>
        /// Reference Curve that is used as reference for the measurements from the Data field
        /// </summary>
        public GainPoint[] ReferenceCurve { get; set; }

        /// <summary>
        /// ReferenceCurve is never serialized by serializers that honour the ShouldSerialize
        /// pattern; subclasses can override this.
        /// </summary>
        public virtual bool ShouldSerializeReferenceCurve() => false;

        /// <summary>
        /// Most recent calibration timestamp of any of the Mics, NULL when no calibration was done so far
        /// </summary>
        /// <returns></returns>
        public DateTime? GetCalibrationTime()
        {
            // A null time sorts lowest, so any set time wins; with an empty Data, FirstOrDefault
            // gives a default pair whose null Value yields null.
            return Data.OrderByDescending(c => c.Value?.CalibrationTime)?.FirstOrDefault().Value?.CalibrationTime;
        }
    }
}
