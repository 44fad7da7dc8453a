using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Base of the device objects: the hardware they belong to, the open state, the interfaces they
    /// offer and the errors they report. Opening on demand sets IsOpen; closing goes through CloseEx.
    /// </summary>
    public abstract class BaseHardwareDevice : IHardwareDevice, IDisposable
    {
        /// <summary>Damping [dB] from which an input counts as not routed (muted)</summary>
        public const double MUTE_DAMPING = 200.0;

        protected IHardware m_hardware;
        private bool m_isOpen;

        protected BaseHardwareDevice(IHardware hardware)
        {
            m_hardware = hardware;
        }

        /// <summary>Raised with the error code and its text</summary>
        public event Action<uint, string> DeviceError;

        public virtual bool IsOpen
        {
            get { return m_isOpen; }
            set { m_isOpen = value; }
        }

        public virtual bool IsSimulated => false;

        /// <summary>The serial of the product signature; null when the device has none</summary>
        public virtual string Serial => GetInterface<IProductInfo>()?.Serial;

        public virtual IList<OutputType> Outputs => null;

        public virtual HardwareCaps Capabilities => HardwareCaps.Undefined;

        /// <summary>Undecoded data that identifies the device; null when there is none</summary>
        public virtual object DeviceData => null;

        /// <summary>Serial with the product text; null when unknown</summary>
        public virtual string LongSerial => null;

        public virtual T GetInterface<T>() where T : class
        {
            return this as T;
        }

        /// <summary>Marks the device in use; quickOpen skips the start-up sequence of the device</summary>
        public virtual bool Open(bool quickOpen)
        {
            return true;
        }

        public virtual void Close()
        {
            CloseEx(false);
        }

        /// <summary>Closes the device; shutdown also powers down what the device switched on</summary>
        public virtual void CloseEx(bool shutdown)
        {
            IsOpen = false;
        }

        /// <summary>Text about the device, on several lines in the long format; null when unknown</summary>
        public virtual string GetText(bool longFormat)
        {
            return null;
        }

        /// <summary>Reads the power state of the device into the power object (may be null); false when it cannot be read</summary>
        public virtual bool UpdatePower(IHardwarePower power)
        {
            return false;
        }

        /// <summary>A device without an LED ignores it.</summary>
        public virtual void SetLed(LedColors color)
        {
        }

        public void InvokeDeviceError(uint code, string message)
        {
            raise_DeviceError(code, message);
        }

        protected void raise_DeviceError(uint code, string message)
        {
            DeviceError?.Invoke(code, message);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Base of the devices whose inputs are routed to their outputs with a level per output.
    /// </summary>
    public abstract class BaseRoutedHardwareDevice : BaseHardwareDevice, IRoutedHardwareDevice
    {
        protected BaseRoutedHardwareDevice(IHardware hardware)
            : base(hardware)
        {
        }

        public IHardware Hardware => m_hardware;

        public virtual double LevelLatency => 0.0;

        public abstract bool MuteOutputs(IList<OutputType> outputTypes, bool mute, bool wait);

        public abstract double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency);

        public abstract bool GetInputGainRange(InputType inputType, ref double min, ref double max);

        public abstract void SetLevel(OutputType outputType, double level);

        public abstract void SetRoutingValue(OutputType outputType, InputType inputType, double value);

        public abstract void ClearRoutingValues(OutputType outputType);

        public abstract void Apply();

        /// <summary>The pin of the output: by default the one on the same bits</summary>
        protected virtual OutputPinType GetOutputPin(OutputType outputType)
        {
            return (OutputPinType)outputType;
        }

        /// <summary>Highest level of the output for any signal and frequency</summary>
        public virtual double GetMaxLevel(OutputType outputType)
        {
            return GetMaxLevel(outputType, SignalType.None, null);
        }

        /// <summary>Mutes or unmutes the input on the output; true when anything changed</summary>
        public virtual bool MuteInput(OutputType outputType, InputType inputType, bool mute)
        {
            return false;
        }

        /// <summary>Sets the highpass filter of the output; false when the device has none for it</summary>
        public virtual bool SetHighPassFilter(OutputType outputType, int frequency)
        {
            return false;
        }

        /// <summary>Sets the impedance of the output; null resets it</summary>
        public virtual void SetImpedance(OutputType outputType, int? impedance)
        {
        }

        /// <summary>Number of the talk back microphone, the first is 0</summary>
        public virtual int TalkMicrophoneNumber => 0;

        /// <summary>Number of the REM microphone, the first is 0</summary>
        public virtual int RemMicrophoneNumber => 0;

        /// <summary>True when the LEDs of the probes show the state of the test</summary>
        public virtual bool UseProbeLeds { get; set; }

        /// <summary>Lights the LED of the probe of the side</summary>
        public virtual void SetProbeLed(Earside side, LedColors ledColor)
        {
        }
    }
}
