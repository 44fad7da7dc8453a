// Stand-in for the camera layer's window host: the native child window that a WDM camera previews into, placed
// in a WPF decorator. No camera is connected, so it creates no window and raises no window event.
using System;
using System.Windows.Controls;

namespace WDM
{
    public delegate void WindowCreatedHandler(bool created, IntPtr hWnd, IntPtr hParentWnd);

    public class WdmHwndHost
    {
        private readonly Decorator m_placeholder;

        public WdmHwndHost(Decorator placeholder)
        {
            m_placeholder = placeholder;
        }

        /// <summary>Raised when the native window is created or destroyed; never here.</summary>
        public event WindowCreatedHandler EWindowCreated;

        public bool IsValid() => false;
    }
}
