namespace Common.Interfaces.Enums
{
    /// <summary>Provides the ability to ask a <see cref="SpeechScoringType"/> about specific qualities</summary>
    public static class SpeechScoringExtensions
    {
        /// <summary>Returns true if <see cref="SpeechScoringType"/> includes the 50% point</summary>
        public static bool Has50(this SpeechScoringType type)
        {
            // Weighted_50 includes the 50% point but not the 33% and 66% points.
            return (type == SpeechScoringType.Weighted_33_50_66 || type == SpeechScoringType.Weighted_50);
        }

        /// <summary>Returns true if <see cref="SpeechScoringType"/> includes the 33% and 66% points</summary>
        public static bool Has3366(this SpeechScoringType type)
        {
            return (type == SpeechScoringType.Weighted_33_66 || type == SpeechScoringType.Weighted_33_50_66);
        }
    }
}
