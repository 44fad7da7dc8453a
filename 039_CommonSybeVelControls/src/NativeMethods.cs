using System;
using System.Runtime.InteropServices;

namespace Common.SybeVel.Controls
{
    /// <summary>
    /// Win32 calls behind the maximize fix: the monitor of a window, its work area and the state
    /// and edge of the taskbar.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, [In, Out] MONITORINFO lpmi);

        [DllImport("shcore")]
        public static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

        [DllImport("shell32")]
        public static extern IntPtr SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        /// <summary>
        /// True when the taskbar is set to hide itself automatically.
        /// </summary>
        public static bool IsTaskBarHidden()
        {
            APPBARDATA data = new APPBARDATA { cbSize = Marshal.SizeOf(typeof(APPBARDATA)) };
            int state = SHAppBarMessage((int) ABMsg.ABM_GETSTATE, ref data).ToInt32();
            return (state & (int) ABState.ABS_AUTOHIDE) == (int) ABState.ABS_AUTOHIDE;
        }

        /// <summary>
        /// Edge the taskbar is docked to, ABE_UNDEFINED when the shell does not tell.
        /// </summary>
        public static ABEdge GetTaskBarPos()
        {
            APPBARDATA data = new APPBARDATA { cbSize = Marshal.SizeOf(typeof(APPBARDATA)) };
            if (SHAppBarMessage((int) ABMsg.ABM_GETTASKBARPOS, ref data) == IntPtr.Zero)
            {
                return ABEdge.ABE_UNDEFINED;
            }

            return (ABEdge) data.uEdge;
        }
    }
}
