namespace Common.Interfaces.Core.Aud
{
    /// <summary>
    /// A ToneGenerator creates a continuous tone in the specified output (created with
    /// AudModel.CreateToneGenerator).
    /// </summary>
    public interface IToneGenerator
    {
        /// <summary>
        /// The frequency is in Hz.
        /// </summary>
        int Frequency { get; set; }
    }
}
