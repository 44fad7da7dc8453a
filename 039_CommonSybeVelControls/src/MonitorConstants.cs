namespace Common.SybeVel.Controls
{
    /// <summary>
    /// Flags for MonitorFromWindow; values equal the Windows constants.
    /// </summary>
    internal static class MonitorConstants
    {
        public const int MONITOR_DEFAULTTONEAREST = 0x00000002;
    }
}
