namespace Peldador.Gen2.Core.Interfaces
{
    /// <summary>
    /// Indicates an object that provides settings for the SDK.
    /// </summary>
    internal interface ISDKSettings
    {
        bool IsRTTLoggingEnabled { get;  }
        /// <summary>
        /// The debug and release round-trip-time limits are separate values.
        /// </summary>
        int Ep1DebugMaxRTT { get; }
        int Ep1ReleaseMaxRTT { get; }
        bool NotifyOnEEGOrMicDataProcessingError { get; }
    }
}
