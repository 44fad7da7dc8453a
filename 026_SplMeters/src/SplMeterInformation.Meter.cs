using System;

/// <summary>
/// Rest of SplMeterInformation: what the native meter reports about itself, connected first (with
/// its settings, through <see cref="Connect"/>) when it isn't, as nothing else connects it.
/// </summary>
internal partial class SplMeterInformation
{
    /// <summary>Connects the meter; set by the meter that makes this information.</summary>
    internal Func<bool> Connect;

    public unsafe string Serial => Connected()->GetSerialNumber();

    public unsafe DateTime? CalibrationTime => Connected()->GetCalibrationTime();

    private unsafe CSPLMeter* Connected()
    {
        if (!m_splMeter->IsConnected)
        {
            Connect?.Invoke();
        }
        return m_splMeter;
    }
}
