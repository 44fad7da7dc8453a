namespace Common.Interfaces.Enums
{
    public static class PulseTypeExtensions
    {
        /// <summary>Any interrupted presentation (not continuous).</summary>
        public static bool IsPulsed(this PulseType pulseType) => pulseType != PulseType.Undefined && pulseType != PulseType.Continuous;

        /// <summary>Switches between continuous and pulsed (gated) presentation.</summary>
        public static PulseType Toggle(this PulseType pulseType) => pulseType.IsPulsed() ? PulseType.Continuous : PulseType.Gated;
    }
}
