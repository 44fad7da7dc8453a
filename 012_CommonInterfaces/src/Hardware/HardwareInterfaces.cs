namespace Common.Interfaces.Hardware
{
    /// <summary>The listening monitor of a device.</summary>
    public interface IHardwareMonitor
    {
    }

    /// <summary>The talk forward path of a device.</summary>
    public interface IHardwareTalkForward
    {
    }

    /// <summary>Watches the state of the REM probes.</summary>
    public interface IRemProbeStateMonitor
    {
    }

    /// <summary>Finds and holds the sound level meters.</summary>
    public interface ISplMeterManager
    {
        /// <summary>The meter chosen in the settings; null when none is.</summary>
        ISplMeter SplMeter { get; }
    }

    /// <summary>What a monitor can do.</summary>
    public enum MonitorCaps
    {
    }

    /// <summary>What a talk forward can do.</summary>
    public enum TalkForwardCaps
    {
    }
}
