using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Newtonsoft.Json;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// The microphone calibration of a REM or HIT device as the program keeps it: per side the
    /// device serial and, per calibration type, the value [dB], microphone serial and time.
    /// A device with one set of values (NumberOfSides 1) keeps them under Left for either side.
    /// Import and Export read and write the whole calibration as a file; writing to the device is
    /// the device class's own (Save gives null here: nothing was written).
    /// </summary>
    public abstract class BaseRemHitCalibration : IRemHitCalibration, IDisposable
    {
        private readonly Dictionary<Earside, RemHitCalibrationData> m_calibration = new Dictionary<Earside, RemHitCalibrationData>();

        protected BaseRemHitCalibration() : this(0, 0)
        {
        }

        /// <param name="baseRefOffset">Offset [dB] of the device's reference microphones before calibration.</param>
        /// <param name="baseTubeOffset">Offset [dB] of its probe tubes before calibration.</param>
        protected BaseRemHitCalibration(double baseRefOffset, double baseTubeOffset)
        {
            BaseRefOffset = baseRefOffset;
            BaseTubeOffset = baseTubeOffset;
        }

        public double BaseRefOffset { get; }

        public double BaseTubeOffset { get; }

        /// <summary>Sides the device keeps values for: 2, or 1 when one set serves both.</summary>
        protected virtual int NumberOfSides => 2;

        /// <summary>The type a value of <paramref name="calType"/> is stored under (to fold names of one value).</summary>
        protected virtual RemHitCalibrationType TranslateMicType(RemHitCalibrationType calType) => calType;

        private Earside Side(Earside earside) => NumberOfSides == 1 || !earside.IsSingleSide() ? Earside.Left : earside;

        private RemHitCalibrationData Side(Earside earside, bool create)
        {
            var side = Side(earside);
            if (!m_calibration.TryGetValue(side, out var data) && create) m_calibration[side] = data = new RemHitCalibrationData();
            return data;
        }

        private RemHitMicrophoneData Mic(Earside earside, RemHitCalibrationType calType, bool create)
        {
            var side = Side(earside, create);
            if (side == null) return null;
            var type = TranslateMicType(calType);
            if (!side.Data.TryGetValue(type, out var mic) && create) side.Data[type] = mic = new RemHitMicrophoneData();
            return mic;
        }

        public IDictionary<Earside, RemHitCalibrationData> Calibration => m_calibration;

        public abstract bool SupportSerial { get; }

        /// <summary>True when every side of <paramref name="earside"/> holds calibration data.</summary>
        public virtual bool IsValid(Earside earside)
        {
            var sides = earside.IsSingleSide() ? new[] { earside } : new[] { Earside.Left, Earside.Right };
            return sides.Select(Side).Distinct().All(s => m_calibration.TryGetValue(s, out var d) && d.Data.Count > 0);
        }

        public string GetDeviceSerial(Earside earside) => Side(earside, false)?.DeviceSerial;

        public void SetDeviceSerial(Earside earside, string serial) => Side(earside, true).DeviceSerial = serial;

        public string GetSerial(Earside earside, RemHitCalibrationType calType) => Mic(earside, calType, false)?.Serial;

        public void SetSerial(Earside earside, RemHitCalibrationType calType, string serial)
        {
            Mic(earside, calType, true).Serial = serial;
            OnCalibrationChanged(earside, calType);
        }

        public DateTime? GetCalibrationTime(Earside earside, RemHitCalibrationType calType) => Mic(earside, calType, false)?.CalibrationTime;

        public void SetCalibrationTime(Earside earside, RemHitCalibrationType calType, DateTime? time) => Mic(earside, calType, true).CalibrationTime = time;

        public virtual double GetCalValue(Earside earside, RemHitCalibrationType calType) => Mic(earside, calType, false)?.Value ?? 0.0;

        public virtual bool SetCalValue(Earside earside, RemHitCalibrationType calType, double value)
        {
            Mic(earside, calType, true).Value = value;
            OnCalibrationChanged(earside, calType);
            return true;
        }

        /// <summary>A copy of the stored data of a microphone; null when there is none.</summary>
        public RemHitMicrophoneData GetData(Earside earside, RemHitCalibrationType calType) => Mic(earside, calType, false)?.MakeClone();

        public void SetData(Earside earside, RemHitCalibrationType calType, RemHitMicrophoneData data)
        {
            var side = Side(earside, true);
            var type = TranslateMicType(calType);
            if (data == null) side.Data.Remove(type);
            else side.Data[type] = data.MakeClone();
            OnCalibrationChanged(earside, calType);
        }

        public virtual bool? Save(Earside earside) => null;

        public virtual bool Export(string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(m_calibration, Formatting.Indented));
            return true;
        }

        /// <summary>Takes the calibration of a file exported before; false when the file holds none.</summary>
        public virtual bool Import(string path)
        {
            var imported = JsonConvert.DeserializeObject<Dictionary<Earside, RemHitCalibrationData>>(File.ReadAllText(path));
            if (imported == null || imported.Count == 0) return false;
            m_calibration.Clear();
            foreach (var side in imported) m_calibration[Side(side.Key)] = side.Value;
            foreach (var side in m_calibration)
                foreach (var type in side.Value.Data.Keys.ToList())
                    OnCalibrationChanged(side.Key, type);
            return true;
        }

        public event RemHitCalibrationChangedEvent CalibrationChanged;

        protected void OnCalibrationChanged(Earside earside, RemHitCalibrationType calType) => CalibrationChanged?.Invoke(earside, calType);

        public virtual void Dispose()
        {
        }
    }
}
