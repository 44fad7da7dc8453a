namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Smoothing of a measured curve, as the settings store it: the number of neighbouring points
    /// on each side that a point is averaged with.
    /// </summary>
    public static class SmoothIndex
    {
        public const int None = 0;
    }
}
