using System;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.Core.RemHit;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Native product data holds per-side records 140 bytes apart, and the serial string starts 16
    /// bytes into each record; the reference microphone's serial (31 characters at most) starts 48
    /// bytes in.
    /// </summary>
    public unsafe class RemCalibration : BaseRemHitCalibration, IRemCalibration, IRemHitCalibration, IDisposable
    {
        #region Fields

        private IHardware m_hardware;
        private bool m_isValid;
        private int m_epromOffset;
        private CRemProductData3* m_remProductData;
        private CModeSwitch* m_modeSwitch;
        static GainPoint[] m_defaultReferenceCurve;
        private const int c_referenceSerialOffset = 48;
        private const int c_referenceSerialLength = 32;

        #endregion

        /// <summary>
        /// The REM calibration of a device: its native product data (a 140-byte record per probe,
        /// the serial 16 bytes in), read from the device's product-data memory at the offset; it
        /// stays zeroed when the device gives none. The serials of both sides are taken from it.
        /// </summary>
        public RemCalibration(IHardware hardware, CModeSwitch* modeSwitch, int epromOffset)
        {
            m_hardware = hardware;
            m_epromOffset = epromOffset;
            m_remProductData = (CRemProductData3*) NativeHeap.New(sizeof(CRemProductData3));
            m_modeSwitch = modeSwitch;
            m_isValid = modeSwitch != null && modeSwitch->ReadProductData(m_remProductData, sizeof(CRemProductData3), epromOffset);
            for (int index = 0; index < 2; index++)
            {
                SetDeviceSerial((Earside)index, new string((sbyte*) ((byte*) m_remProductData + index*140 + 16)));
                byte* record = (byte*) m_remProductData + index*140;
                double time = *(double*) record;
                if (!m_isValid || time == 0)
                    continue;
                base.SetCalValue((Earside)index, RemHitCalibrationType.Probe, *(short*) (record + 8)/10.0);
                base.SetCalValue((Earside)index, RemHitCalibrationType.Reference, *(short*) (record + 10)/10.0);
                base.SetCalValue((Earside)index, RemHitCalibrationType.Tube, *(short*) (record + 12)/10.0);
                SetSerial((Earside)index, RemHitCalibrationType.Reference, new string((sbyte*) (record + c_referenceSerialOffset)));
                SetCalibrationTime((Earside)index, RemHitCalibrationType.Probe, DateTime.FromOADate(time));
                SetCalibrationTime((Earside)index, RemHitCalibrationType.Reference, DateTime.FromOADate(time));
                SetCalibrationTime((Earside)index, RemHitCalibrationType.Tube, DateTime.FromOADate(time));
            }
        }

        /// <summary>
        /// Writes the probe and reference values of each side (tenths of a dB at offsets 8 and 10 of
        /// the side's 140-byte record, as the HIT product data keeps them), its tube value (at 12),
        /// the time (at 0) and its reference microphone's serial to the device; false when the
        /// device takes no write.
        /// </summary>
        public override bool? Save(Earside earside)
        {
            bool saved = m_modeSwitch != null;
            for (int index = 0; index < 2 && saved; index++)
            {
                if (earside != Earside.Both && earside != (Earside)index)
                    continue;
                byte* record = (byte*) m_remProductData + index*140;
                *(double*) record = (GetCalibrationTime((Earside)index, RemHitCalibrationType.Reference) ?? DateTime.Now).ToOADate();
                *(short*) (record + 8) = (short) Module1.froundi(GetCalValue((Earside)index, RemHitCalibrationType.Probe)*10.0);
                *(short*) (record + 10) = (short) Module1.froundi(GetCalValue((Earside)index, RemHitCalibrationType.Reference)*10.0);
                *(short*) (record + 12) = (short) Module1.froundi(GetCalValue((Earside)index, RemHitCalibrationType.Tube)*10.0);
                byte[] serial = System.Text.Encoding.ASCII.GetBytes(GetSerial((Earside)index, RemHitCalibrationType.Reference) ?? string.Empty);
                for (int i = 0; i < c_referenceSerialLength; i++)
                    record[c_referenceSerialOffset + i] = i < serial.Length && i < c_referenceSerialLength - 1 ? serial[i] : (byte) 0;
                saved = m_modeSwitch->WriteProductData(record, 140, m_epromOffset + index*140);
            }
            return saved;
        }

        #region IDisposable Members

        private void _dispose0()
        {
            _dispose1();
        }

        private void _dispose1()
        {
            if (m_remProductData != null)
            {
                Module1.delete(m_remProductData, 556u);
                m_remProductData = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dispose0();
            }
            else
            {
                _dispose1();
            }
        }

        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public override bool SupportSerial
        {
            get { return true; }
        }

        /// <summary>
        /// Copies both side serials from native data into the base before exporting, so the
        /// exported file carries current serials. Each must be null-terminated in its record.
        /// </summary>
        public override bool Export(string path)
        {
            int index = 0;
            do
            {
                sbyte* str = (sbyte*) ((byte*) m_remProductData + index*140 + 16);
                // Side indices 0 and 1 are cast straight to Earside.
                SetDeviceSerial((Earside)index, new string(str));
                checked { index++; }
            } while (index < 2);
            return base.Export(path);
        }
    }
}
