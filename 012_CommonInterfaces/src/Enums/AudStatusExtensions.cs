namespace Common.Interfaces.Enums
{
    public static class AudStatusExtensions
    {
        /// <summary>
        /// A result that stands for a measured level: heard, or better than the level tested.
        /// </summary>
        public static bool IsLikeValid(this AudStatus status) => status == AudStatus.Heard || status == AudStatus.BetterThan;

        /// <summary>
        /// A result without a measured level: not heard, no response, not tested or not testable.
        /// </summary>
        public static bool IsInvalid(this AudStatus status) =>
            status == AudStatus.NotHeard || status == AudStatus.NoResponse || status == AudStatus.DidNotTest || status == AudStatus.CouldNotTest;

        /// <summary>
        /// A level a fitting prescription can use: a measured level or one estimated from its neighbours.
        /// </summary>
        public static bool CanUseForFitting(this AudStatus status) => status.IsLikeValid() || status == AudStatus.Estimated;
    }
}
