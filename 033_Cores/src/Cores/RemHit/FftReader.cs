/*
 * A concrete FFT reader holding pointers to native audio objects and the stream API it was built
 * with. The shorter constructor defaults that API to RemHitStreamApi. AddFilters attaches the
 * optional IIR filter from AddFilter ahead of the analysis filters on the audio reader. It also
 * turns RMS streaming on the chain on or off from the control's mode flags. Disposal calls release
 * first and then always the base Dispose.
 */
using System;

using IReader = Common.Interfaces.Core.RemHit.IFftMeasurement;
using Device = Common.Interfaces.Hardware;


namespace Cores.RemHit
{
    /// <summary>
    /// Type of the measurement object
    /// </summary>
    public unsafe partial class FftReader
        : Cores.RemHit.BaseFftReader
        , Common.Interfaces.Core.RemHit.IFftMeasurement
        , Common.Interfaces.Core.RemHit.IRmsStreamMeasurement
        , Common.Interfaces.Core.RemHit.ISampleStreamMeasurement
    {
        #region Members

        protected CPixAudioDevice* m_pixAudioDevice;
        protected CPixAudio* m_pixAudioReader;
        protected CPixAudioMixer* m_audioMixer;
        protected CPixAudioProducer* m_inputProducer;

        private CPixAudio.CPixAudioAPI m_api; 
        #endregion


        #region Constructor / Destructor

        public FftReader(
            int core,
            Common.Interfaces.Core.RemHit.IFftControl fft,
            Common.Interfaces.Hardware.IRoutedHardwareDevice device,
            Common.Interfaces.Hardware.IRemHitHardwareOffsets offsets,
            CPixAudio.CPixAudioAPI api)
            : base(core, fft, device, offsets)
        {
            //Set defaults
            m_pixAudioReader = null;
            m_audioMixer = null;
            m_inputProducer = null;

            // Stored for the native audio setup.
            m_api = api;
        }

        public FftReader(
            int core,
            Common.Interfaces.Core.RemHit.IFftControl fft,
            Common.Interfaces.Hardware.IRoutedHardwareDevice device,
            Common.Interfaces.Hardware.IRemHitHardwareOffsets offsets)
            : this(core, fft, device, offsets, CPixAudio.CPixAudioAPI.RemHitStreamApi)
        { }

        private void releaseImpl()
        {
            release();
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(
                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if(disposing) {
                //Dispose managed resources
                try {
                    releaseImpl();
                }
                finally { base.Dispose(true); }
            }
            else {
                try {
                    release();
                }
                finally { base.Dispose(false); }
            }
        }

        #endregion

        #region Methods

        protected override void AddFilters(CPixMultiFilter* filters)
        {
            // With no audio reader nothing is attached, but the RMS streaming switch below is
            // still applied.
            if(m_pixAudioReader != null) {
                // The IIR filter (of AddFilter) runs in front of the analysis.
                if(m_iirFilter != null) {
                    pix_Audio_AddFilter(m_pixAudioReader, (CPixAudioFilter*)m_iirFilter, true);
                }
                pix_Audio_AddFilter(m_pixAudioReader, (CPixAudioFilter*)filters, false);
            }
            // For example, a mode that includes the RmsStreaming flag gives a nonzero bitwise AND,
            // which enables streaming.
            filters->SetRmsStreaming(((int)m_fft.ProbeGainControlMode & (int)Common.Interfaces.Core.RemHit.GainControlMode.RmsStreaming) != 0);

            GC.KeepAlive(this);
        }

        #endregion
    }


} //namespace Cores.RemHit
