using System.Runtime.InteropServices;

namespace Common.SybeVel.Controls
{
    /// <summary>
    /// Monitor and work area in device pixels; a class so GetMonitorInfo fills it in place, with
    /// cbSize set to the structure size as the native call requires.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class MONITORINFO
    {
        public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        public RECT rcMonitor;
        public RECT rcWork;
        public int dwFlags;
    }
}
