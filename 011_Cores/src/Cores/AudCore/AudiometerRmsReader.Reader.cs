/*
 * While started, the reader builds its own chain on the audiometer's sound device: an input
 * producer feeds a filtered producer holding an RMS filter, and an audio reader reads from it. A
 * dispatcher timer then copies the filter's level into Rms every ReadInterval milliseconds. Start
 * and Deactivate share m_isActive, so repeated calls of either do nothing. Deactivate stops the
 * timer first and then deletes the native objects in the reverse order of their creation.
 */
using System;
using Common.Interfaces.Core.Aud;
using System.Windows.Threading;

namespace Cores.AudCore
{
    /// <summary>
    /// Rest of AudiometerRmsReader: while started, the input of the audiometer's sound device is
    /// read through an RMS filter, whose level is taken every 200 ms.
    /// </summary>
    public partial class AudiometerRmsReader
    {
        private const int ReadInterval = 200;

        private unsafe CPixAudioDevices* m_pixAudioDevices;
        private unsafe CPixFilteredProducer* m_filteredProducer;

        int IAudiometerRmsReader.Frequency
        {
            get { return m_frequency; }
            set
            {
                if (m_frequency != value)
                {
                    m_frequency = value;
                    OnPropertyChanged("Frequency");
                }
            }
        }

        /// <summary>
        /// Starts reading when the audiometer has a sound device with an input.
        /// </summary>
        public virtual unsafe void Start()
        {
            if (m_isActive)
                return;
            var context = m_audiometer.GetContext();
            m_pixAudioDevices = CPixAudioDevices.Create(context, true);
            // When the hardware's device is not found, the device list is deleted and the reader
            // stays inactive, so a later Start tries again.
            if (!m_pixAudioDevices->Select(m_audiometer.Hardware.HardwareId))
            {
                CAudCoreCalls.Delete(m_pixAudioDevices);
                m_pixAudioDevices = null;
                return;
            }
            m_inputProducer = CPixInputProducer.Create(context, &m_pixAudioDevices->Device);
            m_rmsFilter = CPixRMSFilter.Create(context);
            m_filteredProducer = CPixFilteredProducer.Create(context);
            // The RMS filter sits on the input producer's output, and the reader below reads from
            // the filtered producer, not from the input directly.
            CAudCoreCalls.SetProducer(m_filteredProducer, (CPixAudioProducer*)m_inputProducer);
            CAudCoreCalls.AddFilter(m_filteredProducer, (CPixAudioFilter*)m_rmsFilter, false);
            m_pixAudioReader = CPixAudioReader.Create(context, (CPixAudioProducer*)m_filteredProducer);
            m_pixAudioReader->Start();

            // A DispatcherTimer ticks on the dispatcher of the thread that created it, so Rms is
            // set on the thread that called Start.
            m_dispatchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ReadInterval) };
            m_dispatchTimer.Tick += OnReadTimerTick;
            m_dispatchTimer.Start();
            m_isActive = true;
        }

        public virtual void Stop()
        {
            Deactivate();
        }

        private unsafe void OnReadTimerTick(object sender, EventArgs e)
        {
            double rms;
            // The null check skips the read once the filter has been deleted; a false GetRms
            // leaves Rms at its last value.
            if (m_rmsFilter != null && m_rmsFilter->GetRms(&rms))
                Rms = rms;
        }

        private unsafe void Deactivate()
        {
            if (!m_isActive)
                return;
            m_isActive = false;
            m_dispatchTimer.Stop();
            m_dispatchTimer.Tick -= OnReadTimerTick;
            m_dispatchTimer = null;
            m_pixAudioReader->Stop();
            CAudCoreCalls.Delete(m_pixAudioReader);
            m_pixAudioReader = null;
            CAudCoreCalls.Delete(m_filteredProducer);
            m_filteredProducer = null;
            CAudCoreCalls.Delete(m_rmsFilter);
            m_rmsFilter = null;
            CAudCoreCalls.Delete(m_inputProducer);
            m_inputProducer = null;
            CAudCoreCalls.Delete(m_pixAudioDevices);
            m_pixAudioDevices = null;
        }
    }
}
