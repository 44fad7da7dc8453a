namespace Modules.VROA.AUXControl
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using Common;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Hardware;
    using Common.SuiteTools;
    using Common.SuiteTools.Extensions;
    using Cores.CoreEx;

    /// <inheritdoc cref="IPlaybackControl" />
    public partial class VROAAuxControl : PlaybackControl, IPlaybackControl
    {
        private void ReleaseManagedObjects()
        {
            ReleaseUnmanagedResources();
        }

        /// <summary>
        /// Gets or sets the settings for the Virtual ROA Device.
        /// </summary>
        public VROAAuxControlSettings Settings
        {
            get => m_settings!;
            set => m_settings = value;
        }

        /// <inheritdoc/>
        public override unsafe void Activate()
        {
            if (!IsActive)
            {
                // Simulated devices skip all hardware setup and stay inactive.
                if (Device.IsSimulated)
                {
                    GC.KeepAlive(this);
                    return;
                }

                try
                {
                    // Audio devices are selected before the hardware opens and the base activation
                    // runs.
                    SelectAudioDevices(m_pixAudioDevices);

                    m_hardware.Device.Open(false);
                    base.Activate();

                    if (m_vraInputMixer != null)
                    {
                        VROAAuxControlMethods.pix_signal_activate(m_vraInputMixer, true);
                    }

                    // Level, gain and balance are applied only when the noise producer exists, as
                    // they drive its mixer.
                    if (IsAudioActive)
                    {
                        Level = Settings.Level;
                        UpdateInputGain();
                        UpdateBalance();

                        IsPlaying = true;
                    }
                }
                catch (Exception)
                {
                    // emergently clean on the open failure
                    Deactivate();
                }
            }
        }

        /// <summary>
        /// Reactivates the codec.
        /// </summary>
        public void Reactivate()
        {
            // Deactivates first so Activate does not return early on an already active control.
            if (IsActive)
            {
                Deactivate();
            }

            Activate();
        }

        /// <summary>
        /// Enumerates the specified devices based on the hardware configuration.
        /// </summary>
        /// <param name="isCapture">
        /// <c>true</c> if the list should consist of capture (input) devices; otherwise,
        /// <c>false</c> if the list should consist of playback (output) devices.
        /// </param>
        /// <returns>
        /// A collection of information about the devices.
        /// </returns>
        public static IList<IStreamingDeviceInfo> EnumerateDevices([MarshalAs(UnmanagedType.Bool)] bool isCapture)
        {
            // Enumerate all of the relevant microphone and audio devices for this CODEC.
            IList<IStreamingDeviceInfo> deviceInformation = StreamingDeviceInformation.Enumerate(isCapture);

            // Remove the devices associated with the selected hardware so that they are not used by another VRA instance for Primary/Backup
            IList<IHardware>? currentDevices = SuiteProps.Resolve<IHardwareManager>()?.SelectedDevices;
            // With no hardware manager or no selection, every enumerated device is returned.
            if (currentDevices != null)
            {
                for (int deviceIndex = 0; deviceIndex < deviceInformation.Count; deviceIndex++)
                {
                    bool notFound = true;
                    for (int pairedDevicesIndex = 0; pairedDevicesIndex < currentDevices.Count && notFound; pairedDevicesIndex++)
                    {
                        IList<string> pairedDeviceHardwareId = currentDevices[pairedDevicesIndex].HardwareIds();
                        for (int pairedDeviceIndex = 0; pairedDeviceIndex < pairedDeviceHardwareId.Count && notFound; pairedDeviceIndex++)
                        {
                            string pairedDevice = pairedDeviceHardwareId[pairedDeviceIndex];
                            // A device is dropped on its first match against any hardware ID of
                            // any selected device; the notFound flag stops the inner loops.
                            if (StreamingDeviceInformation.Match(deviceInformation[deviceIndex].HardwareId, pairedDevice))
                            {
                                // The post-decrement steps the index back so the item that slides
                                // into this slot is still checked.
                                deviceInformation.RemoveAt(deviceIndex--);
                                notFound = false;
                            }
                        }
                    }
                }
            }

            return deviceInformation;
        }

        /// <summary>
        /// Gets the specific information concerning the output streaming device.
        /// </summary>
        /// <value>The output device's information.</value>
        public IStreamingDeviceInfo OutputDeviceInfo => m_outputDeviceInfo!;

        /// <summary>
        /// Gets the specific information concerning the input streaming device.
        /// </summary>
        /// <value>The input device's information.</value>
        public IStreamingDeviceInfo InputDeviceInfo => m_inputDeviceInfo!;

        /// <summary>
        /// Gets the range (in dB) of volumes for the auxiliary device.
        /// </summary>
        /// <value>The output audio range in dB.</value>
        public Tuple<double, double> OutputLevelRange => m_vraOutputRange!;

        /// <summary>
        /// Gets the range (in dB) of gain for the microphone.
        /// </summary>
        /// <value>Gets the microphone input gain range in dB.</value>
        public Tuple<double, double> InputGainRange => m_vraInputRange!;

        /// <summary>
        /// Gets or sets the microphone input gain in dB.
        /// </summary>
        /// <value>The microphone input gain range in dB.</value>
        public double InputGain
        {
            get
            {
                double inputGain = Settings.InputGain;
                GC.KeepAlive(this);
                return inputGain;
            }
            set
            {
                // The setting is stored before UpdateInputGain runs so the new value is what gets
                // applied.
                Settings.InputGain = value;
                UpdateInputGain();
            }
        }

        /// <summary>
        /// Gets or sets the noise to microphone balance.
        /// </summary>
        /// <value>
        /// The noise to microphone balance.
        /// </value>
        public double NoiseToMicBalance
        {
            get
            {
                double balance = Settings.Balance;
                GC.KeepAlive(this);
                return balance;
            }

            set
            {
                // Stored first, because UpdateBalance reads the balance back from Settings.
                Settings.Balance = value;
                UpdateBalance();
            }
        }

        /// <summary>
        /// The input VU meter for viewing input levels.
        /// </summary>
        /// <value>
        /// The input vu meter.
        /// </value>
        public IVuMeter InputVuMeter => m_auxInputVuMeter!;

        /// <summary>
        /// Gets a value indicating if there is audio configured.
        /// </summary>
        /// <value>
        /// <c>true</c> if audio is configured; otherwise, <c>false</c>.
        /// </value>
        public unsafe bool IsAudioActive
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get => m_vraNoiseProducer != null;
        }

        /// <summary>
        /// Gets a value indicating if an input is configured.
        /// </summary>
        /// <value>
        /// <c>true</c> if audio is configured; otherwise, <c>false</c>.
        /// </value>
        public unsafe bool IsInputActive
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_vraInputProducer != null; }
        }

        /// <summary>
        /// Gets a value indicating if an input is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if input is enabled; otherwise, <c>false</c>.
        /// </value>
        public unsafe bool IsInputEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool isInputEnabled = Settings.IsInputEnabled;
                GC.KeepAlive(this);
                return isInputEnabled;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Settings.IsInputEnabled, which the getter returns, is stored with the filter mute.
                Settings.IsInputEnabled = value;
                if (m_vraInputGainFilter != null)
                {
                    VROAAuxControlMethods.pix_filter_level_mute(m_vraInputGainFilter, !value, 2);
                }

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Gets or sets if noise is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if noise is enabled; otherwise, <c>false</c> to disable noise.
        /// </value>
        public unsafe bool IsNoiseEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get => m_isNoiseEnabled;
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Repeated assignments of the same value make no native call.
                if (m_isNoiseEnabled != value)
                {
                    m_isNoiseEnabled = value;
                    if (m_vraNoiseGainFilter != null)
                    {
                        // A disabled flag mutes the noise filter, and an enabled flag unmutes it.
                        VROAAuxControlMethods.pix_filter_level_mute(m_vraNoiseGainFilter, !m_isNoiseEnabled, 2);
                    }

                    GC.KeepAlive(this);
                }
            }
        }

        /// <inheritdoc/>
        protected override void CreateAudioMixer()
        {
            // Mixer monitoring is switched off before the base mixer is created.
            m_isMixerMonitorEnabled = false;

            base.CreateAudioMixer();
        }

        /// <inheritdoc/>
        protected override void ActivateAudioMixer([MarshalAs(UnmanagedType.Bool)] bool setMaxVolume)
        {
            // The maximum-volume request is always overridden with false, so activation never
            // forces the volume to maximum.
            base.ActivateAudioMixer(false);
        }

        private unsafe void UpdateBalance()
        {
            // Balance is a percentage; for example, 30 gives 0.3 on connection 0 and 0.7 on
            // connection 1.
            double percentChange = Settings.Balance / 100.0;
            VROAAuxControlMethods.pix_connect_set_volume(m_vraMux, 0, percentChange, percentChange);

            // Connection 1 is set only when present; with a single connection only connection 0 is
            // changed.
            if (VROAAuxControlMethods.pix_connect_get_size(m_vraMux) > 1)
            {
                VROAAuxControlMethods.pix_connect_set_volume(m_vraMux, 1, 1.0 - percentChange, 1.0 - percentChange);
            }

            GC.KeepAlive(this);
        }

        /// <inheritdoc/>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.Bool)] bool disposing)
        {
            // Both branches release unmanaged resources, and the base Dispose runs in a finally so
            // it still executes if release throws.
            if (disposing)
            {
                try
                {
                    ReleaseManagedObjects();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    ReleaseUnmanagedResources();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
