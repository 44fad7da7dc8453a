/*
 * Fields of one app-bar request: window, callback message, edge, rectangle and flag.
 */
using System;

namespace Common.SybeVel.Controls
{
    public struct APPBARDATA
    {
        public int cbSize;
        public IntPtr hWnd;
        public int uCallbackMessage;
        public int uEdge;
        public RECT rc;
        public bool lParam;
    }
}
