// Stand-in for the native sound level meter driver that the SPL-meter plug-in reaches through
// pointers: CSPLMeter, and CSPLMeterDevice for the meter on a serial port. No meter is connected:
// Connect fails and the meter tells no serial and no calibration; the device keeps the settings
// it is given. A derived meter starts with its base, as in the native layout.
using System;

public unsafe struct CSPLMeter
{
    public bool IsConnected;

    /// <summary>Opens the meter; false, as none is connected.</summary>
    public bool Connect()
    {
        return IsConnected;
    }

    public void Disconnect()
    {
        IsConnected = false;
    }

    /// <summary>Serial number read from the meter; null while none is connected.</summary>
    public string GetSerialNumber()
    {
        return null;
    }

    /// <summary>Date of the meter's last calibration; null while none is connected.</summary>
    public DateTime? GetCalibrationTime()
    {
        return null;
    }
}

public unsafe struct CSPLMeterDevice
{
    public CSPLMeter Base;
    public int TimeOut;
    public int CommandDelay;
    public int AverageTime;
    public int AverageSamples;
    public int ReadingSpeed;
    public int PeakFilter;
    public int BroadbandWeighting;

    /// <summary>The serial port the meter sits on; no port is opened.</summary>
    public void SetPort(string portName, int timeOut, int commandDelay)
    {
        TimeOut = timeOut;
        CommandDelay = commandDelay;
    }

    public void SetAveraging(int averageTime, int averageSamples, int readingSpeed)
    {
        AverageTime = averageTime;
        AverageSamples = averageSamples;
        ReadingSpeed = readingSpeed;
    }

    public void SetFilters(int peakFilter, int broadbandWeighting)
    {
        PeakFilter = peakFilter;
        BroadbandWeighting = broadbandWeighting;
    }
}
