using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Audiometer hardware functions beyond plain audio output.
    /// </summary>
    public interface IAudHardwareDevice
    {
        /// <summary>
        /// Returns true if a patient response button has been pushed for a test
        /// </summary>
        bool IsPatientResponsePushed { get; }

        /// <summary>
        /// Sets the impedance
        /// </summary>
        /// <param name="outputType">The output device</param>
        /// <param name="impedance">The impedance (Null means "reset impedance")</param>
        void SetImpedance(OutputType outputType, int? impedance);

        /// <summary>
        /// Sets the highpass filter
        /// </summary>
        /// <param name="outputType">The output type</param>
        /// <param name="frequency">
        /// The frequency, if zero (highpass filter is turned off) or matching the
        /// predefined list of value, if not the value is failed
        /// </param>
        /// <returns>
        /// If passed value matches the predefined frequency list without error,
        /// functions returns true
        /// </returns>
        bool SetHighPassFilter(OutputType outputType, int frequency);

        /// <summary>
        /// Gets the patient talk back microphone number, first mic is 0
        /// </summary>
        int TalkMicrophoneNumber { get; }
    }
}
