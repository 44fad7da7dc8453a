using System;

namespace Common.SybeVel.Controls
{
    /// <summary>
    /// Scale of a monitor against 96 dpi, e.g. 144 dpi gives 1.5.
    /// </summary>
    internal static class WindowsScreenHelper
    {
        /// <summary>
        /// Gives 1 on both axes where the monitor dpi cannot be read (shcore exists from Windows
        /// 8.1 on).
        /// </summary>
        public static void GetDpiScaleForMonitor(IntPtr monitor, int dpiType, out double xScale, out double yScale)
        {
            xScale = 1d;
            yScale = 1d;
            try
            {
                if (NativeMethods.GetDpiForMonitor(monitor, dpiType, out uint dpiX, out uint dpiY) == 0)
                {
                    xScale = dpiX / 96d;
                    yScale = dpiY / 96d;
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
            }
        }
    }
}
