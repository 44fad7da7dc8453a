using System;
using System.Windows;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Stores and restores where a window stands.
    /// </summary>
    public static class WindowsPositionHelper
    {
        /// <summary>The bounds to store: the restore bounds of a maximized window.</summary>
        public static Rect GetStorePosition(Window window) =>
            window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight) : window.RestoreBounds;

        /// <summary>Places the window at the stored position and maximizes it when it was.</summary>
        public static void RecallPosition(IWindowsPosition position, Window window)
        {
            if (position == null || window == null)
                return;
            RecallPosition(position.Position, window);
            if (position.IsMaximized)
                window.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Places the window at <paramref name="rect"/>; an empty rect leaves it where it is. With
        /// <paramref name="keepOnScreen"/> the window is moved back into the screen's work area.
        /// </summary>
        public static void RecallPosition(Rect rect, Window window, bool keepOnScreen = false)
        {
            if (window == null || rect.IsEmpty || rect.Width <= 0 || rect.Height <= 0)
                return;
            if (keepOnScreen)
            {
                var area = SystemParameters.WorkArea;
                rect.Width = System.Math.Min(rect.Width, area.Width);
                rect.Height = System.Math.Min(rect.Height, area.Height);
                rect.X = System.Math.Max(area.Left, System.Math.Min(rect.X, area.Right - rect.Width));
                rect.Y = System.Math.Max(area.Top, System.Math.Min(rect.Y, area.Bottom - rect.Height));
            }
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = rect.X;
            window.Top = rect.Y;
            window.Width = rect.Width;
            window.Height = rect.Height;
        }
    }
}
