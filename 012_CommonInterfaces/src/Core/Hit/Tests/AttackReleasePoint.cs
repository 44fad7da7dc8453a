namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// Attack-Release data struct.
    /// </summary>
    public struct AttackReleasePoint
    {
        /// <summary>
        /// With defaults, both new AttackReleasePoint() and this constructor give time 0 and output
        /// 0.
        /// </summary>
        public AttackReleasePoint(double time = 0.0, double output = 0.0)
        {
            Time = time;
            Output = output;
        }

        /// <summary>
        /// Copies both fields; ref only avoids copying the struct argument and does not change it.
        /// </summary>
        public AttackReleasePoint(ref AttackReleasePoint p)
        {
            Time = p.Time;
            Output = p.Output;
        }

        /// <summary>
        /// Time in msec of sound input (negative values before sound, zero at onset).
        /// </summary>
        public double Time { get; set; }

        /// <summary>
        /// Output level in dB SPL of the hearing instrument at the specified time.
        /// </summary>
        public double Output { get; set; }
    }
}
