// Stand-in for the native sound level meter driver that the SPL-meter plug-in reaches through
// pointers: CSPLMeter, and CSPLMeterDevice for the meter on a serial port. No meter is connected
// unless a run or test plugs one in (CSPLMeter.Plug: serial, calibration time): Connect finds the
// plugged meter, which then tells its serial and calibration time; without one Connect fails and
// the meter tells nothing. The device keeps the settings it is given. A derived meter starts with
// its base, as in the native layout.
using System;

public unsafe struct CSPLMeter
{
    /// <summary>The meter plugged in: serial and calibration time; null when none is.</summary>
    private static Tuple<string, DateTime> s_plugged;

    public bool IsConnected;

    public static void Plug(string serial, DateTime calibrationTime)
    {
        s_plugged = Tuple.Create(serial, calibrationTime);
    }

    public static void Unplug()
    {
        s_plugged = null;
    }

    /// <summary>Opens the meter; false when none is plugged in.</summary>
    public bool Connect()
    {
        IsConnected = s_plugged != null;
        return IsConnected;
    }

    public void Disconnect()
    {
        IsConnected = false;
    }

    /// <summary>Serial number read from the meter; null while none is connected.</summary>
    public string GetSerialNumber()
    {
        var meter = s_plugged;
        return IsConnected && meter != null ? meter.Item1 : null;
    }

    /// <summary>Date of the meter's last calibration; null while none is connected.</summary>
    public DateTime? GetCalibrationTime()
    {
        var meter = s_plugged;
        return IsConnected && meter != null ? meter.Item2 : (DateTime?)null;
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
