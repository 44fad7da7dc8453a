using System;

/// <summary>
/// Rest of SplMeterInformation: what the native meter reports about itself.
/// </summary>
internal partial class SplMeterInformation
{
    public unsafe string Serial => m_splMeter->GetSerialNumber();

    public unsafe DateTime? CalibrationTime => m_splMeter->GetCalibrationTime();
}
