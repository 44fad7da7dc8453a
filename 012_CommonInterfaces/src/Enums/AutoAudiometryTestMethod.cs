namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Zero marks an unset method.
    /// </summary>
    public enum AutoAudiometryTestMethod
    {
        Undefined = 0,
        Ascending = 1,
        Bracketing = 2
    }
}
