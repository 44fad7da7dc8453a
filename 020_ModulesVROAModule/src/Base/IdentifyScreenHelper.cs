/*
 * Puts a borderless, topmost black square with a white number on every screen, and each square
 * closes on its own after three seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Modules.VROAModule.Base
{
    /// <summary>
    /// Shows each connected screen's number in large figures on that screen for a few seconds, so the
    /// tester can tell which screen is which when assigning booth sides.
    /// </summary>
    public static class IdentifyScreenHelper
    {
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(3);

        public static void IdentifyScreens()
        {
            var screens = System.Windows.Forms.Screen.AllScreens;
            // Screens are numbered from 1 in Screen.AllScreens order.
            for (int i = 0; i < screens.Length; i++)
            {
                // The square is centred in the working area: with Left 0 and Width 1920, Left
                // becomes 0 + 960 - 100 = 860.
                var area = screens[i].WorkingArea;
                var window = new Window
                {
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    Topmost = true,
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    Left = area.Left + area.Width / 2 - 100,
                    Top = area.Top + area.Height / 2 - 100,
                    Width = 200,
                    Height = 200,
                    Background = Brushes.Black,
                    Content = new TextBlock
                    {
                        Text = (i + 1).ToString(),
                        FontSize = 120,
                        Foreground = Brushes.White,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                };
                // Each window gets its own timer, and the lambda captures only that pair, so each
                // tick closes one window.
                var timer = new DispatcherTimer { Interval = ShowTime };
                timer.Tick += (s, e) =>
                {
                    // The timer is stopped first so the tick runs only once.
                    timer.Stop();
                    window.Close();
                };
                // The method does not wait for the windows to close; they close later on this
                // thread's dispatcher.
                window.Show();
                timer.Start();
            }
        }
    }
}
