using System;

namespace Common.Interfaces.Hardware
{
    /// <summary>A sound level meter.</summary>
    public interface ISplMeter
    {
        /// <summary>Model name, as the meter list shows it.</summary>
        string Name { get; }

        /// <summary>The meter's own settings; setting them applies them to the meter.</summary>
        ISplMeterSettings Settings { get; set; }

        /// <summary>What the connected meter tells about itself.</summary>
        ISplMeterInformation Information { get; }
    }

    /// <summary>Settings of one meter model.</summary>
    public interface ISplMeterSettings
    {
        string Name { get; }
    }

    /// <summary>Identity and calibration of the connected meter; null values when none is connected.</summary>
    public interface ISplMeterInformation
    {
        string Serial { get; }

        DateTime? CalibrationTime { get; }
    }

    /// <summary>Level readings streamed from the meter.</summary>
    public interface ISplMeterStreaming
    {
    }
}
