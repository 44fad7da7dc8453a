using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    /// <summary>The device object of an <see cref="IHardware"/>; further abilities come through GetInterface.</summary>
    public interface IHardwareDevice
    {
        /// <summary>The hardware this device belongs to</summary>
        IHardware Hardware { get; }

        /// <summary>True for a simulated device without hardware</summary>
        bool IsSimulated { get; }

        /// <summary>Opens the device; a quick open skips the full initialisation</summary>
        bool Open(bool quickOpen);

        /// <summary>Returns the device, or a part of it, as <typeparamref name="T"/>; null if it has no such ability</summary>
        T GetInterface<T>() where T : class;

        /// <summary>Reports an error of the device to its listeners</summary>
        void InvokeDeviceError(uint code, string message);
    }

    /// <summary>A device whose inputs are routed to its outputs at set levels; changes take effect on Apply.</summary>
    public interface IRoutedHardwareDevice : IHardwareDevice
    {
        IList<OutputType> Outputs { get; }

        /// <summary>Time [ms] until a level change is heard</summary>
        double LevelLatency { get; }

        void SetRoutingValue(OutputType outputType, InputType inputType, double value);
        void ClearRoutingValues(OutputType outputType);
        void SetLevel(OutputType outputType, double level);

        /// <summary>Null <paramref name="outputTypes"/> means all outputs</summary>
        bool MuteOutputs(IList<OutputType> outputTypes, bool mute, bool wait);

        /// <summary>Highest level of an output for a signal; a null frequency asks for any frequency</summary>
        double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency);

        void Apply();
    }

    /// <summary>A REM/HIT device with switchable probe gains.</summary>
    public interface IRemHitHardwareDevice
    {
        /// <summary>The probe gains [dB] in rising order; null if the gain is fixed</summary>
        IList<double> ProbeGains { get; }
    }

    /// <summary>Level offsets of the inputs of a REM/HIT device.</summary>
    public interface IRemHitHardwareOffsets
    {
    }
}
