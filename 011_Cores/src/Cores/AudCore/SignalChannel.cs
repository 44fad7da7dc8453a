/*
 * Extends the base channel with native equalizer data, compressor settings and a device-reported
 * gain range for microphone inputs. Equalization loading also flags a level update when the output
 * gain changes. Disposing frees the equalizer data.
 */
using System;
using System.Runtime.ExceptionServices;


namespace Cores.AudCore
{
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Enums;
    using static Common.Interfaces.Enums.SignalTypeExtensions;

    internal partial class SignalChannel : BaseSignalChannel, Common.Interfaces.Core.Aud.ISignalChannel, IDisposable
    {
        private unsafe void FreeEqData()
        {
            // The field is cleared after freeing, so a second call does nothing.
            if (m_eqData != null)
            {
                CPixEqualizer.CEqData* eqData = m_eqData;
                if (eqData != null)
                {
                    CAudCoreCalls.DestroyEqData(eqData);
                    CAudCoreCalls.Delete((void*)eqData, 40u);
                }
                m_eqData = null;
            }
        }

        public override (Double, Double) InputGainRange
        {
            get
            {
                double splLower = 0.0;
                double splUpper = 0.0;

                // Microphone inputs ask the device for the range of the current input type; other
                // signals use plus or minus 20.
                if (m_signalType.IsMicrophone())
                {
                    m_baseAudiometer.m_device.GetInputGainRange(m_inputType, ref splLower, ref splUpper);
                    return (splLower, splUpper);
                }
                return (-20.0, 20.0);
            }
        }

        public override bool SetEqualization(IEqualization equalization, int crossFadeTime, bool force)
        {
            // The result is 1 when the old and new output gains differ, with a null equalization
            // counting as 0.0. Going from none to a 3.0 gain gives 1, so Level is flagged along
            // with Equalization.
            int gainDifference = (((m_equalization != null) ? m_equalization.OutputGain : 0.0) == ((equalization != null) ? equalization.OutputGain : 0.0)) ? 0 : 1;
            if (this.LoadEqualization(equalization, crossFadeTime, force))
            {
                Update(((gainDifference != 0) ? SignalUpdateFlags.Level : SignalUpdateFlags.None) | SignalUpdateFlags.Equalization);
                return true;
            }
            return false;
        }

        public unsafe CPixEqualizer.CEqData* EqData => m_eqData;

        public CompressorData EqCompressorData => m_eqCompressorData;

        public override CompressorData Compression => m_compressorData;

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // The equalizer data is freed whether or not disposing is true.
            FreeEqData();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public unsafe SignalChannel(BaseAudiometer audiometer, int index) : base(audiometer, index)
        {
            m_eqData = (CPixEqualizer.CEqData*)null;
            m_baseAudiometer = audiometer;
        }

        protected CompressorData m_compressorData;

        public double m_targetLevel;

        protected unsafe CPixEqualizer.CEqData* m_eqData;
        protected CompressorData m_eqCompressorData;
        protected IEqualization m_equalization;

        protected BaseAudiometer m_baseAudiometer;
    }
}
