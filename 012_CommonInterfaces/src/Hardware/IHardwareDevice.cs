using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    /// <summary>A connected device: its state, outputs and the further interfaces it offers.</summary>
    public interface IHardwareDevice
    {
        bool IsOpen { get; }

        /// <summary>True when the device is simulated in software</summary>
        bool IsSimulated { get; }

        /// <summary>Serial of the device; null when unknown</summary>
        string Serial { get; }

        /// <summary>Serial with the product text; null when unknown</summary>
        string LongSerial { get; }

        /// <summary>Outputs the device offers</summary>
        IList<OutputType> Outputs { get; }

        HardwareCaps Capabilities { get; }

        /// <summary>Returns the interface T of the device, or null when it has none</summary>
        T GetInterface<T>() where T : class;

        /// <summary>Reports an error of the device to its listeners</summary>
        void InvokeDeviceError(uint code, string message);

        /// <summary>Errors of the device: code and message</summary>
        event Action<uint, string> DeviceError;

        /// <summary>Opens the device; a quick open skips what a first use does not need. False on failure</summary>
        bool Open(bool quickOpen);

        /// <summary>Lights the device's LED in <paramref name="color"/>, e.g. the colour of the ear in test</summary>
        void SetLed(LedColors color);
    }

    /// <summary>A device whose inputs are routed to its outputs with a level per output.</summary>
    public interface IRoutedHardwareDevice : IHardwareDevice
    {
        IHardware Hardware { get; }

        /// <summary>Time [ms] until a level change is heard</summary>
        double LevelLatency { get; }

        /// <summary>Mutes or unmutes the outputs (all of them when null); true when anything changed</summary>
        bool MuteOutputs(IList<OutputType> outputTypes, bool mute, bool wait);

        /// <summary>Highest level of the output for the signal; frequency null for any</summary>
        double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency);

        /// <summary>Gain range of the input; false when the input has no adjustable gain</summary>
        bool GetInputGainRange(InputType inputType, ref double min, ref double max);

        void SetLevel(OutputType outputType, double level);

        /// <summary>Routes the input to the output with the damping value (dB)</summary>
        void SetRoutingValue(OutputType outputType, InputType inputType, double value);

        /// <summary>Removes every input from the output</summary>
        void ClearRoutingValues(OutputType outputType);

        /// <summary>Writes the pending levels and routing to the device</summary>
        void Apply();
    }

    /// <summary>Watches which outputs of a device are powered.</summary>
    public interface IHardwarePowerMonitor
    {
        /// <summary>Whether the device can tell which outputs are powered</summary>
        bool IsSupported { get; }

        /// <summary>Watching switched on or off</summary>
        bool IsActive { get; set; }

        bool IsOutputPowered(OutputType outputType);

        /// <summary>Raised with the outputs whose power changed</summary>
        event Action<IList<OutputType>> PowerChanged;
    }
}
