namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Smoothing of a measured curve, as the settings store it: the width in points of the window
    /// a point is averaged over, centred on it; 0 is none.
    /// </summary>
    public static class SmoothIndex
    {
        public const int None = 0;
    }
}
