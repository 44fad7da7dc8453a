namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Supplies the audio format used by default.
    /// </summary>
    public interface IAudioDevice
    {
        /// <summary>
        /// Default audio format for all tests
        /// </summary>
        AudioFormat DefaultAudioFormat { get; }
    }
}
