namespace Common.Interfaces.Enums
{
    public static class SimulationModeExtensions
    {
        /// <summary>
        /// What the hearing aid simulator divides the prescribed gain by: a mild simulation gives a
        /// third of it, a moderate one half, a pronounced one 1.5 times and an aggressive one twice
        /// the gain; the other modes give the full gain.
        /// </summary>
        public static double MhaDivisor(this SimulationMode mode)
        {
            switch (mode)
            {
                case SimulationMode.Mild:
                    return 3.0;
                case SimulationMode.Moderate:
                    return 2.0;
                case SimulationMode.Pronounced:
                    return 2.0 / 3.0;
                case SimulationMode.Aggressive:
                    return 0.5;
                default:
                    return 1.0;
            }
        }
    }
}
