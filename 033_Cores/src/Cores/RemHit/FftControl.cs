/*
 * Runs two FFT readers, left at index 0 and right at index 1, over one device's sound input and
 * presents them to the core as one control. Activate creates the native audio device list, selects
 * the device by hardware id and gives its device to both readers. Start and Stop then drive the
 * readers per ear, and Deactivate stops them and frees the list. Shared settings are written to
 * both readers and read back from the left one, and each write raises PropertyChanged with the
 * property's name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Cores.RemHit
{
    /// <summary>
    /// The FFT pipeline of a REM/HIT device: one reader per ear (index 0 left, 1 right), each a
    /// multi filter of the engine on the device's recording (its sound input, found by the hardware
    /// id on <see cref="Activate"/>). The readers hand out the spectra and RMS values of their ear.
    /// </summary>
    public unsafe class FftControl : IFftControl
    {
        private readonly IRoutedHardwareDevice m_device;
        private readonly FftReader[] m_readers;
        /// <summary>
        /// Owned by this control: it is set only while active, created in Activate and deleted in
        /// Deactivate or after a failed select.
        /// </summary>
        private CPixAudioDevices* m_audioDevices;
        private bool m_isActive;
        /// <summary>
        /// The two gain control modes are only stored and announced here; they are not handed to
        /// the readers.
        /// </summary>
        private GainControlMode m_probeGainControlMode;
        private GainControlMode m_referenceGainControlMode;
        private Dispatcher m_dispatcher;

        /// <summary>
        /// The reader of each ear is made by <paramref name="createReader"/> (ear index, this
        /// control); by default a plain <see cref="FftReader"/>.
        /// </summary>
        public FftControl(int coreNumber, IRoutedHardwareDevice device, Func<int, IFftControl, FftReader> createReader = null)
        {
            CoreNumber = coreNumber;
            m_device = device;
            // The default reader receives the ear index, this control and the device.
            createReader = createReader ?? ((core, fft) => new FftReader(core, fft, device, null));
            m_readers = new[] { createReader(0, this), createReader(1, this) };
            // The channel is set from the array index after creation, so whatever the factory
            // does, reader 0 gets channel 0 and reader 1 gets channel 1.
            for (int i = 0; i < m_readers.Length; i++)
                m_readers[i].Channel = i;
        }

        public FftReader[] Readers => m_readers;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        #region IFftProperties
        /// <summary>
        /// The getters read reader 0 only; Set writes both readers alike, so they agree unless a
        /// reader is changed directly through Readers.
        /// </summary>
        public int MinFrequency { get => m_readers[0].MinFrequency; set => Set(r => r.MinFrequency = value); }
        public int MaxFrequency { get => m_readers[0].MaxFrequency; set => Set(r => r.MaxFrequency = value); }
        public int OctaveDivider { get => m_readers[0].OctaveDivider; set => Set(r => r.OctaveDivider = value); }
        public bool FillEmptyBins { get => m_readers[0].FillEmptyBins; set => Set(r => r.FillEmptyBins = value); }
        public int TransformsPerSecond { get => m_readers[0].TransformsPerSecond; set => Set(r => r.TransformsPerSecond = value); }
        /// <summary>
        /// The setter discards the value because each reader's channel is fixed by the constructor;
        /// the getter reports the left reader's 0.
        /// </summary>
        public int Channel { get => m_readers[0].Channel; set { } }
        public double Latency => m_readers[0].Latency;

        public Dispatcher Dispatcher
        {
            get => m_dispatcher;
            set
            {
                m_dispatcher = value;
                Set(r => r.Dispatcher = value);
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setting MaxFrequency raises
        /// one PropertyChanged for "MaxFrequency" after both readers are updated.
        /// </summary>
        private void Set(Action<FftReader> set, [CallerMemberName] string name = null)
        {
            foreach (var reader in m_readers)
                set(reader);
            OnPropertyChanged(name);
        }
        #endregion

        public int CoreNumber { get; }
        public IMeasurement[] Measurement => m_readers;
        public IRmsStreamMeasurement[] RmsStreamMeasurement => m_readers;
        public ISampleStreamControl SampleStreamControl => null;
        public MicrophoneSystem MicrophoneSystem => MicrophoneSystem.RemProbe;
        public IHardware Hardware => m_device.Hardware;

        /// <summary>
        /// Finds the device's recording and hands it to the readers; false when the device records
        /// nothing (no sound input found).
        /// </summary>
        public bool Activate()
        {
            // A second call returns true without creating another device list.
            if (m_isActive)
                return true;
            m_audioDevices = CPixAudioDevices.Create(CPixAudio.getContext(), true);
            // When Select fails, the list is deleted and the control stays inactive, so a later
            // Activate tries again.
            if (!m_audioDevices->Select(m_device.Hardware?.HardwareId))
            {
                CAudCoreCalls.Delete(m_audioDevices);
                m_audioDevices = null;
                return false;
            }
            foreach (var reader in m_readers)
                reader.Activate(&m_audioDevices->Device);
            m_isActive = true;
            OnPropertyChanged(nameof(IsActive));
            return true;
        }

        public void Deactivate()
        {
            if (!m_isActive)
                return;
            // The readers are stopped, then deactivated, before the device list they use is
            // deleted.
            Stop();
            foreach (var reader in m_readers)
                reader.Deactivate();
            CAudCoreCalls.Delete(m_audioDevices);
            m_audioDevices = null;
            m_isActive = false;
            OnPropertyChanged(nameof(IsActive));
        }

        public bool IsActive => m_isActive;

        /// <summary>Starts the readers of the ear side (both for Both).</summary>
        public void Start(Earside earside = Earside.Both)
        {
            // Before Activate, Start throws with the localized cannot-start message.
            if (!m_isActive)
                throw new InvalidOperationException(Common.Localization.Properties.Resources.RemCoreCannotStart);
            // Left starts reader 0, Right starts reader 1 and Both starts both; any other value
            // starts none but still raises the IsRunning change.
            if (earside == Earside.Both || earside == Earside.Left)
                m_readers[0].Start();
            if (earside == Earside.Both || earside == Earside.Right)
                m_readers[1].Start();
            OnPropertyChanged(nameof(IsRunning));
        }

        public void Stop()
        {
            // Both readers are stopped whatever ear was started.
            foreach (var reader in m_readers)
                reader.Stop();
            OnPropertyChanged(nameof(IsRunning));
        }

        /// <summary>
        /// True while either reader runs, for example after Start(Earside.Left) alone.
        /// </summary>
        public bool IsRunning => m_readers.Any(r => r.IsRunning);

        public GainControlMode ProbeGainControlMode
        {
            get => m_probeGainControlMode;
            set { m_probeGainControlMode = value; OnPropertyChanged(); }
        }

        public GainControlMode ReferenceGainControlMode
        {
            get => m_referenceGainControlMode;
            set { m_referenceGainControlMode = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The channel indexes the readers directly, 0 left and 1 right; any other value throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void SetProbeGain(int channel, double gain) => m_readers[channel].ProbeGain = gain;

        public double GetProbeGain(int channel) => m_readers[channel].ProbeGain;

        /// <summary>
        /// The same filter goes to both readers, and no property change is raised.
        /// </summary>
        public void AddFilter(FilterType filter, int frequency, double gain, double bandwidthOrQ = 1.0, bool isQ = false)
        {
            foreach (var reader in m_readers)
                reader.AddFilter(filter, frequency, gain, bandwidthOrQ, isQ);
        }

        public void Dispose()
        {
            // Deactivation stops the readers and frees the device list before each reader is
            // disposed.
            Deactivate();
            foreach (var reader in m_readers)
                reader.Dispose();
        }
    }
}
