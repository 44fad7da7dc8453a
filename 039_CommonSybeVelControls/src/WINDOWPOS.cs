/*
 * Sequential layout of the position data sent with WM_WINDOWPOSCHANGING; StyledWindow sets a bit
 * in flags and writes it back.
 */
using System;
using System.Runtime.InteropServices;

namespace Common.SybeVel.Controls
{
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPOS
    {
        public IntPtr hWnd;
        public IntPtr hwndInsertAfter;
        public int x;
        public int y;
        public int cx;
        public int cy;
        public uint flags;
    }
}
