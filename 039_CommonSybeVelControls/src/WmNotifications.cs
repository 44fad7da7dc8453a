/*
 * Window message codes that StyledWindow.WinProc switches on; it handles three of them.
 */
namespace Common.SybeVel.Controls
{
    internal enum WmNotifications : int
    {
        WM_MOVE = 0x0003,
        WM_SIZE = 0x0005,
        WM_DESTROY = 0x0002,
        WM_GETMINMAXINFO = 0x0024,
        WM_ERASEBKGND = 0x0014,
        WM_WINDOWPOSCHANGING = 0x0046
    }
}
