namespace Common.SybeVel.Controls
{
    /// <summary>
    /// MONITOR_DPI_TYPE values for GetDpiForMonitor.
    /// </summary>
    internal static class NativeConstants
    {
        public const int MDTEffectiveDpi = 0;
    }
}
