namespace Common.Interfaces.Hardware
{
    /// <summary>The listening monitor of a device: what the operator hears (signal, masking, talk back) and how loud.</summary>
    public interface IHardwareMonitor : System.ComponentModel.INotifyPropertyChanged, Core.Common.ISuspendUpdate
    {
        MonitorCapabilities Capabilities { get; }

        bool IsSignalEnabled { get; set; }
        bool IsMaskingEnabled { get; set; }
        bool IsTalkBackEnabled { get; set; }

        double SignalLevel { get; set; }
        double SignalLevelMin { get; }
        double SignalLevelMax { get; }

        double MaskingLevel { get; set; }

        double TalkBackLevel { get; set; }
        double TalkBackLevelMin { get; }
        double TalkBackLevelMax { get; }
    }

    /// <summary>The talk forward path of a device.</summary>
    public interface IHardwareTalkForward
    {
    }

    /// <summary>Watches the state of the REM probes.</summary>
    public interface IRemProbeStateMonitor
    {
        /// <summary>What changed about a probe.</summary>
        public enum StateChange
        {
            /// <summary>The state as it stands when a listener starts watching.</summary>
            Initial,
            /// <summary>A probe was connected.</summary>
            Connected,
            /// <summary>A probe's calibration was checked.</summary>
            Validated,
            /// <summary>A probe became unusable.</summary>
            Invalid,
            /// <summary>A probe's status (serial, calibration, battery) changed.</summary>
            StatusChanged,
        }

        bool IsConnected(Enums.Earside earside);
        bool IsReady(Enums.Earside earside);
        /// <summary>Null when the calibration state is not known.</summary>
        bool? IsCalibrated(Enums.Earside earside);
        string GetSerial(Enums.Earside earside);
        string GetLastConnectedSerial(Enums.Earside earside);
        /// <summary>Null when no battery reading is available.</summary>
        int? GetBatteryCharge(Enums.Earside earside);

        bool IsPairingSupported { get; }
        /// <summary>Shows the pairing dialog.</summary>
        void ShowPairing();
        /// <summary>Turns pairing on or off for the probes of the side; returns the previous state.</summary>
        bool EnablePairing(Enums.Earside earside, bool enable);

        /// <summary>Raised with the kind of change, the probe's side and the sender.</summary>
        event System.Action<StateChange, Enums.Earside, IRemProbeStateMonitor> StateChanged;
    }

    /// <summary>Finds and holds the sound level meters.</summary>
    public interface ISplMeterManager : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>The meter chosen in the settings; null when none is.</summary>
        ISplMeter SplMeter { get; }

        /// <summary>The manager's settings (the selected meter).</summary>
        Common.Interfaces.Setup.ISettings Settings { get; }

        /// <summary>The choice of the meter as a setup shows it.</summary>
        ISplMeterViewModel SplMeterViewModel { get; }
    }

    /// <summary>
    /// The choice of the sound level meter: the meters offered (those the filter lets through, all
    /// without one; "Custom" too with UseCustom) and the selected one. Asking to read the meter's
    /// information raises ReadSplMeterInformation for whoever shows it.
    /// </summary>
    public interface ISplMeterViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        System.Func<ISplMeter, bool> Filter { get; set; }

        bool UseCustom { get; set; }

        event System.Action ReadSplMeterInformation;
    }

    /// <summary>What a monitor can do.</summary>
    [System.Flags]
    public enum MonitorCapabilities
    {
        ExternalMonitoring = 0x01,
        LinkedLevel = 0x02,
        Masking = 0x04,
        mcAll = ~0,
    }

    /// <summary>What a talk forward can do.</summary>
    public enum TalkForwardCaps
    {
    }
}
