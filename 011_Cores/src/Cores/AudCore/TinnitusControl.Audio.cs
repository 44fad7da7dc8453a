using System;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Cores.AudCore
{
    /// <summary>
    /// Rest of TinnitusControl: activation puts the audiometer in tinnitus mode, where the first
    /// signal channel plays the mux of all tinnitus signals on both of its sides.
    /// </summary>
    public partial class TinnitusControl
    {
        /// <summary>
        /// Saves the audiometer's audio mode and switches it to tinnitus mode. A full (not soft)
        /// activation starts without the signals of an earlier one.
        /// </summary>
        public virtual unsafe void Activate(bool softReset)
        {
            if (this.m_isActive)
                return;
            if (!softReset)
                this.Destroy();
            this.m_isActive = true;
            this.m_audioMode = this.m_audiometer.AudioMode;
            if (this.m_muxProducer == null)
                this.m_muxProducer = CPixAudioMux.Create(this.m_audiometer.GetContext(), CPixAudioMux.MaxInputs);
            this.m_signalPropertyChangeHandler = this.OnSignalPropertyChanged;
            this.SignalChannel.PropertyChanged += this.m_signalPropertyChangeHandler;
            using (new SuspendUpdate(this.m_audiometer))
            {
                this.m_audiometer.AudioMode = AudioMode.Tinnitus;
                this.SignalChannel.InputChannel = 2;
            }
            this.CalculateOffsets();
            this.UpdateSignals();
        }

        /// <summary>
        /// Puts the producer of each signal on its input of the mux and, while active, sets the
        /// levels anew.
        /// </summary>
        private unsafe void UpdateSignals()
        {
            if (this.m_muxProducer == null)
                return;
            for (int i = 0; i < CPixAudioMux.numChannels(this.m_muxProducer); i++)
            {
                TinnitusSignal signal = i < this.m_signals.Count ? this.m_signals[i] as TinnitusSignal : null;
                this.m_muxProducer->SetInput(i, signal != null ? signal.GetProducer() : null);
            }
            if (this.m_isActive)
            {
                for (int i = 0; i < this.m_signals.Count; i++)
                    ((TinnitusSignal)this.m_signals[i]).UpdateMaxLevels();
                using (new SuspendUpdate(this.m_audiometer))
                    this.UpdateLevels(Earside.Both);
            }
        }

        private void ReleaseResources()
        {
            this.Deactivate(false);
            this.Destroy();
        }
    }
}
