using System;

namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Capability flags; bit 16 starts the Bluetooth related flags.
    /// </summary>
    [Flags]
    public enum HardwareCaps
    {
        Undefined = 0,
        Streaming = 1 << 0,
        NoAudioInput = 1 << 1, // E.g. Windows has no acoustical loopback, it has (obviously)a digital one!
        SlowOutputMute = 1 << 2,
        Loopback = 1 << 3, // can play the sound of another audio device
        CanReadDeviceData = 1 << 4,
        SpeechCurve = 1 << 5, // the REM probes can measure on one side with the other side's output (RECD with an insert phone) // DeviceData holds the data read from the device

        NoLeftBtAcCoexistance = 1 << 16 // Central cannot connect LE and BR/EDR at the same time (LE + BR/EDR is OK)
    }
}
