using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Hit
{
    public static class HitSignalTypeExtensions
    {
        /// <summary>
        /// HIT signal values line up with their parent SignalType, so the parent's rule applies.
        /// </summary>
        public static bool IsFrequencyDependent(this HitSignalType signalType)
            => ((SignalType)signalType).IsFrequencyDependent();
    }
}
