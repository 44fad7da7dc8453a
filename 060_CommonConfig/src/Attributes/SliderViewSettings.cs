namespace Common.Config.Attributes
{
    /// <summary>
    /// SliderViewSettings
    /// </summary>
    public class SliderViewSettings
    {
        /// <summary>
        /// SliderViewSettings
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="snapToTicks"></param>
        public SliderViewSettings(double min = 0, double max = 100, bool snapToTicks = true)
        {
            // Interval stays null in this overload. Min defaults to 0, Max to 100 and snapping to
            // on.
            this.Min = min;
            this.Max = max;
            this.SnapToTicks = snapToTicks;
        }

        /// <summary>
        /// SliderViewSettings
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="interval"></param>
        /// <param name="snapToTicks"></param>
        public SliderViewSettings(double min = 0, double max = 100, double? interval = null, bool snapToTicks = true)
        {
            this.Min = min;
            this.Max = max;
            // A null interval means none was given. A double third argument selects this overload,
            // while a bool selects the other.
            this.Interval = interval;
            this.SnapToTicks = snapToTicks;
        }
        /// <summary>
        /// Min
        /// </summary>
        public double Min { get; }

        /// <summary>
        /// Max
        /// </summary>
        public double Max { get; }

        /// <summary>
        /// Interval
        /// </summary>
        public double? Interval { get; }

        /// <summary>
        /// SnapToTicks
        /// </summary>
        public bool SnapToTicks { get; }
    }
}
