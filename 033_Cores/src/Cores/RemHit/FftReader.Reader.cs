/*
 * Binds the reader to one audio device and runs that device's input around the multi filter: the
 * input starts after the analysis and stops before it. Activate with a different device first
 * releases the objects of the previous one.
 */
namespace Cores.RemHit
{
    /// <summary>
    /// Rest of FftReader: the engine's audio input of the probe device, which the multi filter
    /// analyses.
    /// </summary>
    public unsafe partial class FftReader
    {
        public virtual void Activate(CPixAudioDevice* audioDevice)
        {
            // Activating the same device again keeps the existing audio reader.
            if (m_pixAudioDevice == audioDevice)
                return;

            release();
            m_pixAudioDevice = audioDevice;
            if (audioDevice != null)
                m_pixAudioReader = CPixAudio.Create(GetContext(), audioDevice, m_api, System.IntPtr.Zero);
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // Also frees the audio reader and forgets the device, so a later Activate with that
            // same device creates a new reader.
            release();
        }

        public override void Start()
        {
            base.Start();
            if (m_pixAudioReader != null)
                m_pixAudioReader->Start();
        }

        public override void Stop()
        {
            if (m_pixAudioReader != null)
                m_pixAudioReader->Stop();
            base.Stop();
        }

        private void release()
        {
            if (m_pixAudioReader != null)
            {
                m_pixAudioReader->Stop();
                CAudCoreCalls.Delete(m_pixAudioReader);
                m_pixAudioReader = null;
            }

            CAudCoreCalls.Delete(m_audioMixer);
            m_audioMixer = null;
            CAudCoreCalls.Delete(m_inputProducer);
            m_inputProducer = null;
            m_pixAudioDevice = null;
            System.GC.KeepAlive(this);
        }
    }
}
