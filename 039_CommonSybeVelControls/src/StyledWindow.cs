/*
 * Borderless WPF window that draws its own caption, caption buttons and icon from a template, in
 * place of the native frame. The constructor applies a named style and a WindowChrome with every
 * band at zero. OnApplyTemplate then fetches the named template parts, sizes the caption and
 * resize border, and shows or hides buttons from NoClose, NoMaximize, NoMinimize, ResizeMode and
 * WindowStyleEx. Once the HWND exists, a message hook sets the maximized bounds and tracking
 * limits per monitor and scale, and the hook is removed on close. Key events go first to optional
 * delegates that can decide whether the event counts as handled.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shell;
using Common.SybeVel.Controls;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using ABEdge = Common.SybeVel.Controls.ABEdge;
using ABState = Common.SybeVel.Controls.ABState;

namespace Common.SybeVel.Controls
{
    public class StyledWindow : BaseStyledWindow
    {
        public StyledWindow()
        {
            // The handle, and so the message hook, exists only once SourceInitialized fires.
            SourceInitialized += OnSourceInitialized;
            Closed += OnClosed;

            // TryFindResource returns null for a missing key, so Style is then null rather than
            // throwing.
            Style = (Style)TryFindResource("SelviTixWindowStyle");

            // No glass, caption band or resize border yet; OnApplyTemplate sets a 5-unit border
            // and the caption height unless WindowStyleEx is None.
            WindowChrome.SetWindowChrome(this,
                                         new WindowChrome
                                         {
                                             GlassFrameThickness = new Thickness(0),
                                             CaptionHeight = 0,
                                             ResizeBorderThickness = new Thickness(0),
                                             NonClientFrameEdges = NonClientFrameEdges.None
                                         });
        }

        /// <summary>
        /// Id registered by name through user32, once when the class is initialised; every call
        /// with the same name yields the same id.
        /// </summary>
        private static readonly int s_newStart = RegisterWindowMessage("WM_NEW_START");

        /// <summary>
        /// Shown through PART_XamlIcon; a value set before the template is applied is only stored,
        /// and OnApplyTemplate copies it in later.
        /// </summary>
        public static readonly DependencyProperty XamlIconProperty = DependencyProperty.Register("XamlIcon", typeof(FrameworkElement), typeof(StyledWindow), new PropertyMetadata(null, OnXamlIconChangedCallback));

        public override FrameworkElement XamlIcon
        {
            get { return (FrameworkElement) GetValue(XamlIconProperty); }
            set { SetValue(XamlIconProperty, value); }
        }

        private static void OnXamlIconChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // The container is null until the template is applied, and is never fetched when
            // WindowStyleEx is None, so the new value then only waits in the property.
            StyledWindow window = dependencyObject as StyledWindow;
            if (window != null)
            {
                ContentControl container = window.m_xmalIconContainer;
                if (container == null)
                {
                    return;
                }

                container.Content = args.NewValue;
            }
        }

        /// <summary>
        /// Same pattern as XamlIcon, but PART_ExtraControls is fetched whatever the window style.
        /// </summary>
        public static readonly DependencyProperty ExtraControlsProperty = DependencyProperty.Register("ExtraControls", typeof(FrameworkElement), typeof(StyledWindow), new PropertyMetadata(null, OnExtraControlsChangedCallback));

        public FrameworkElement ExtraControls
        {
            get { return (FrameworkElement) GetValue(ExtraControlsProperty); }
            set { SetValue(ExtraControlsProperty, value); }
        }

        private static void OnExtraControlsChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            StyledWindow window = dependencyObject as StyledWindow;
            if (window != null)
            {
                ContentControl container = window.m_extraControls;
                if (container == null)
                {
                    return;
                }

                container.Content = args.NewValue;
            }
        }

        public static readonly DependencyProperty WindowStyleExProperty =
            DependencyProperty.Register("WindowStyleEx",
                typeof(WindowStyle),
                typeof(StyledWindow),
                new PropertyMetadata(WindowStyle.SingleBorderWindow));

        public override WindowStyle WindowStyleEx
        {
            get { return (WindowStyle) GetValue(WindowStyleExProperty); }
            // Choosing None shrinks the four border parts to zero along their length and collapses
            // the maximize and window icons; any other value is only stored. Template parts exist
            // only after the template is applied, so an earlier call finds none.
            set
            {
                SetValue(WindowStyleExProperty, value);

                if (value == WindowStyle.None)
                {
                    FrameworkElement topBorder = GetTemplateChild("PART_TopBorder") as FrameworkElement;
                    if (topBorder != null)
                    {
                        topBorder.Width = 0;
                    }

                    FrameworkElement bottomBorder = GetTemplateChild("PART_BottomBorder") as FrameworkElement;
                    if (bottomBorder != null)
                    {
                        bottomBorder.Width = 0;
                    }

                    FrameworkElement leftBorder = GetTemplateChild("PART_LeftBorder") as FrameworkElement;
                    if (leftBorder != null)
                    {
                        leftBorder.Height = 0;
                    }

                    FrameworkElement rightBorder = GetTemplateChild("PART_RightBorder") as FrameworkElement;
                    if (rightBorder != null)
                    {
                        rightBorder.Height = 0;
                    }

                    FrameworkElement maxIcon = GetTemplateChild("MaxIcon") as FrameworkElement;
                    if (maxIcon != null)
                    {
                        maxIcon.Visibility = Visibility.Collapsed;
                    }

                    FrameworkElement windowIcon = GetTemplateChild("WindowIcon") as FrameworkElement;
                    if (windowIcon != null)
                    {
                        windowIcon.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// -1 is the default and means no override: OnApplyTemplate then leaves the title font and
        /// caption height as the template defines them.
        /// </summary>
        public static readonly DependencyProperty TitleFontSizeProperty =
            DependencyProperty.Register("TitleFontSize", typeof(double), typeof(StyledWindow), new PropertyMetadata(-1d));

        public double TitleFontSize
        {
            get { return (double) GetValue(TitleFontSizeProperty); }
            // Applies the size to PART_TitleText at once when it exists; the caption height is
            // only derived in OnApplyTemplate.
            set
            {
                SetValue(TitleFontSizeProperty, value);

                TextBlock titleBlock = GetTemplateChild("PART_TitleText") as TextBlock;
                if (titleBlock != null)
                {
                    titleBlock.FontSize = value;
                }
            }
        }

        /// <summary>
        /// No default; while it is null, OnApplyTemplate hides the help button.
        /// </summary>
        public static readonly DependencyProperty HelpCommandProperty = DependencyProperty.Register("HelpCommand", typeof(ICommand), typeof(StyledWindow));

        public override ICommand HelpCommand
        {
            get { return (ICommand) GetValue(HelpCommandProperty); }
            set { SetValue(HelpCommandProperty, value); }
        }

        public static readonly DependencyProperty NoCloseProperty =
            DependencyProperty.Register("NoClose", typeof(bool), typeof(StyledWindow), new PropertyMetadata(false, OnNoClosePropertyChanged));

        /// <summary>
        /// Either NoClose or a None style hides the close button, so both are checked. The button
        /// is null before the template is applied, and OnApplyTemplate applies the same rule then.
        /// </summary>
        private static void OnNoClosePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            StyledWindow window = dependencyObject as StyledWindow;
            if (window == null)
            {
                return;
            }

            if (window.m_closeButton != null)
            {
                window.m_closeButton.Visibility = window.WindowStyleEx == WindowStyle.None || window.NoClose ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public override bool NoClose
        {
            get { return (bool) GetValue(NoCloseProperty); }
            set { SetValue(NoCloseProperty, value); }
        }

        /// <summary>
        /// Read only in OnApplyTemplate, so later changes do not affect the maximize button.
        /// </summary>
        public static readonly DependencyProperty NoMaximizeProperty = DependencyProperty.Register("NoMaximize", typeof(bool), typeof(StyledWindow));

        public bool NoMaximize
        {
            get { return (bool) GetValue(NoMaximizeProperty); }
            set { SetValue(NoMaximizeProperty, value); }
        }

        /// <summary>
        /// Read only in OnApplyTemplate, like NoMaximize.
        /// </summary>
        public static readonly DependencyProperty NoMinimizeProperty = DependencyProperty.Register("NoMinimize", typeof(bool), typeof(StyledWindow));

        public bool NoMinimize
        {
            get { return (bool) GetValue(NoMinimizeProperty); }
            set { SetValue(NoMinimizeProperty, value); }
        }

        /// <summary>
        /// Each key-down delegate gets the key and the repeat flag. It returns true or false to set
        /// Handled, or null to leave Handled unchanged.
        /// </summary>
        public static readonly DependencyProperty KeyPreviewDownHandlerProperty =
            DependencyProperty.Register("KeyPreviewDownHandler", typeof(Func<Key, bool, bool?>), typeof(StyledWindow));

        public Func<Key, bool, bool?> KeyPreviewDownHandler
        {
            get { return (Func<Key, bool, bool?>) GetValue(KeyPreviewDownHandlerProperty); }
            set { SetValue(KeyPreviewDownHandlerProperty, value); }
        }

        public static readonly DependencyProperty KeyDownHandlerProperty = DependencyProperty.Register("KeyDownHandler", typeof(Func<Key, bool, bool?>), typeof(StyledWindow));

        public Func<Key, bool, bool?> KeyDownHandler
        {
            get { return (Func<Key, bool, bool?>) GetValue(KeyDownHandlerProperty); }
            set { SetValue(KeyDownHandlerProperty, value); }
        }

        public static readonly DependencyProperty KeyPreviewUpHandlerProperty = DependencyProperty.Register("KeyPreviewUpHandler", typeof(Func<Key, bool?>), typeof(StyledWindow));

        public Func<Key, bool?> KeyPreviewUpHandler
        {
            get { return (Func<Key, bool?>) GetValue(KeyPreviewUpHandlerProperty); }
            set { SetValue(KeyPreviewUpHandlerProperty, value); }
        }

        public static readonly DependencyProperty KeyUpHandlerProperty = DependencyProperty.Register("KeyUpHandler", typeof(Func<Key, bool?>), typeof(StyledWindow));

        public Func<Key, bool?> KeyUpHandler
        {
            get { return (Func<Key, bool?>) GetValue(KeyUpHandlerProperty); }
            set { SetValue(KeyUpHandlerProperty, value); }
        }

        /// <summary>
        /// The delegate runs before the NoClose guard, so a delegate that returns false cannot let
        /// Alt+F4 through while NoClose is set.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (KeyPreviewDownHandler != null)
            {
                // With Alt held, WPF reports Key.System and puts the real key in SystemKey; for
                // Alt+F4 the delegate gets F4.
                bool? result = KeyPreviewDownHandler(e.Key == Key.System ? e.SystemKey : e.Key, e.IsRepeat);
                if (result.HasValue)
                {
                    // False is written too, so it can clear Handled set by an earlier handler.
                    e.Handled = result.Value;
                }
            }

            if (NoClose)
            {
                // F4 arrives as SystemKey while Alt is down, so both fields are checked before the
                // press is marked handled.
                if (e.Key == Key.F4 || e.SystemKey == Key.F4)
                {
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        e.Handled = true;
                    }
                }
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            // Key-up delegates get no repeat flag, and repeating events are skipped.
            if (KeyPreviewUpHandler != null && !e.IsRepeat)
            {
                bool? result = KeyPreviewUpHandler(e.Key == Key.System ? e.SystemKey : e.Key);
                if (result.HasValue)
                {
                    e.Handled = result.Value;
                }
            }

            base.OnPreviewKeyUp(e);
        }

        /// <summary>
        /// Same delegate handling as OnPreviewKeyDown for the bubbling KeyDown event, without the
        /// Alt+F4 guard.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (KeyDownHandler != null)
            {
                bool? result = KeyDownHandler(e.Key == Key.System ? e.SystemKey : e.Key, e.IsRepeat);
                if (result.HasValue)
                {
                    e.Handled = result.Value;
                }
            }

            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (KeyUpHandler != null && !e.IsRepeat)
            {
                bool? result = KeyUpHandler(e.Key == Key.System ? e.SystemKey : e.Key);
                if (result.HasValue)
                {
                    e.Handled = result.Value;
                }
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// HWND saved when the hook is added, so OnClosed can reach the same HwndSource; reset to
        /// zero once unhooked.
        /// </summary>
        private IntPtr m_handler;

        private void OnSourceInitialized(object sender, EventArgs args)
        {
            m_handler = new WindowInteropHelper(this).Handle;
            // FromHwnd can return null, and then no hook is installed.
            HwndSource hWnd = HwndSource.FromHwnd(m_handler);
            hWnd?.AddHook(WinProc);
        }

        /// <summary>
        /// Unhooks once the window has closed, so messages after this point reach default
        /// handling only.
        /// </summary>
        private void OnClosed(object sender, EventArgs args)
        {
            if (m_handler != IntPtr.Zero)
            {
                HwndSource hWnd = HwndSource.FromHwnd(m_handler);
                hWnd?.RemoveHook(WinProc);
                m_handler = IntPtr.Zero;
            }

            Closed -= OnClosed;
        }

        /// <summary>
        /// Sees each message before WPF's own handling; setting handled ends processing of that
        /// message, with ret as the result. Derived windows can override it to handle more
        /// messages.
        /// </summary>
        protected virtual IntPtr WinProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr ret = IntPtr.Zero;

            switch ((WmNotifications) msg)
            {
                case WmNotifications.WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(this, hWnd, lParam);
                    // The limits were written into the message's struct, so marking it handled
                    // makes those values the ones Windows uses.
                    handled = true;
                    break;
                case WmNotifications.WM_ERASEBKGND:
                    // A nonzero result tells Windows the background is already erased, so no
                    // default erase runs.
                    ret = new IntPtr(1);
                    handled = true;
                    break;
                case WmNotifications.WM_WINDOWPOSCHANGING:
                    // Copies out the proposed position, sets bit 0x0100 in flags and writes it
                    // back. handled stays false, so the changed data goes on to normal processing.
                    WINDOWPOS posData = Marshal.PtrToStructure<WINDOWPOS>(lParam);

                    posData.flags |= 0x0100u;

                    Marshal.StructureToPtr(posData, lParam, true);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Fits the maximized rectangle to the work area of the nearest monitor and converts the
        /// WPF size limits to pixels, then writes the struct back. When no monitor is found, the
        /// struct goes back unchanged.
        /// </summary>
        private static void WmGetMinMaxInfo(Window window, IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO) Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            IntPtr monitor = NativeMethods.MonitorFromWindow(hwnd, MonitorConstants.MONITOR_DEFAULTTONEAREST);

            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                NativeMethods.GetMonitorInfo(monitor, monitorInfo);

                // The two outputs are used below as multipliers from WPF sizes to the pixel values
                // MINMAXINFO holds.
                WindowsScreenHelper.GetDpiScaleForMonitor(monitor, NativeConstants.MDTEffectiveDpi, out double xDpiInplace, out double yDpiInplace);

                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;

                //for taskbar bug https://stackoverflow.com/questions/11139863/taskbar-covering-window-when-maximizing-in-wpf-with-allowstransparency-true
                var marginAdjustment = 1;

                // Position is relative to the monitor, so it is the work area's offset from the
                // monitor's corner. Example: monitor 0..1920 with a 40-pixel taskbar on the left
                // gives work-area left 40, so x = 40 and the width below is 1880.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);

                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);



                // Example: MinWidth 400 at a factor of 1.5 gives 600; the cast drops any fraction.
                mmi.ptMinTrackSize.x = (int) (window.MinWidth * xDpiInplace);
                mmi.ptMinTrackSize.y = (int) (window.MinHeight * yDpiInplace);


                // Tracking never exceeds the maximized size; with MaxWidth left at WPF's default
                // of infinity, Math.Min returns ptMaxSize.x.
                mmi.ptMaxTrackSize.x = (int) Math.Min(mmi.ptMaxSize.x, window.MaxWidth * xDpiInplace);
                mmi.ptMaxTrackSize.y = (int) Math.Min(mmi.ptMaxSize.y, window.MaxHeight * yDpiInplace);


                // For a hidden taskbar, one pixel is taken off the maximized area on the taskbar's
                // edge. Left and top move the position and shrink the size; right and bottom only
                // shrink it. Example: left edge on a 1920-wide work area gives x = 1 and width
                // 1919.
                if (NativeMethods.IsTaskBarHidden())
                {
                    ABEdge abEdge = NativeMethods.GetTaskBarPos();

                    switch (abEdge)
                    {
                        case ABEdge.ABE_LEFT:
                            mmi.ptMaxPosition.x += marginAdjustment;
                            mmi.ptMaxSize.x -= marginAdjustment;
                            break;

                        case ABEdge.ABE_TOP:
                            mmi.ptMaxPosition.y += marginAdjustment;
                            mmi.ptMaxSize.y -= marginAdjustment;
                            break;

                        case ABEdge.ABE_RIGHT:
                            mmi.ptMaxSize.x -= marginAdjustment;
                            break;

                        case ABEdge.ABE_BOTTOM:
                            mmi.ptMaxSize.y -= marginAdjustment;

                            break;
                    }
                }
            }

            Marshal.StructureToPtr(mmi, lParam, true);
        }

        /// <summary>
        /// Template parts exist only from here, so all part lookups and WindowChrome adjustments
        /// happen in this override; any missing part is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_caption = (FrameworkElement) GetTemplateChild("PART_Caption");

            if (TitleFontSize != -1)
            {
                TextBlock titleBlock = GetTemplateChild("PART_TitleText") as TextBlock;
                if (titleBlock != null)
                {
                    titleBlock.FontSize = TitleFontSize;
                }

                if (m_caption != null)
                {
                    // Caption height is twice the title font size, e.g. 14 gives 28; it is copied
                    // below to WindowChrome.CaptionHeight.
                    m_caption.Height = TitleFontSize * 2;
                }
            }

            if (WindowStyleEx != WindowStyle.None)
            {
                // Same WindowChrome the constructor set; a None style keeps a zero resize border.
                WindowChrome.GetWindowChrome(this).ResizeBorderThickness = new Thickness(5);
            }

            // Direct casts: a part of another type throws InvalidCastException, while a missing
            // part gives null.
            m_minimizeButton = (Button) GetTemplateChild("PART_MinimizeButton");
            m_maximizeButton = (Button) GetTemplateChild("PART_MaximizeButton");
            m_closeButton = (Button) GetTemplateChild("PART_CloseButton");
            m_helpButton = (Button) GetTemplateChild("PART_HelpButton");

            if (m_minimizeButton != null)
            {
                // Minimize needs CanMinimize, CanResize or CanResizeWithGrip, and the click
                // handler is attached only when the button stays visible.
                if (NoMinimize || (ResizeMode != ResizeMode.CanResize && ResizeMode != ResizeMode.CanMinimize && ResizeMode != ResizeMode.CanResizeWithGrip) || WindowStyleEx == WindowStyle.None)
                {
                    m_minimizeButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    m_minimizeButton.Click += OnMinimizeButtonClick;
                }
            }

            if (m_maximizeButton != null)
            {
                // Maximize needs CanResize or CanResizeWithGrip, so CanMinimize alone hides it.
                if (NoMaximize || (ResizeMode != ResizeMode.CanResize && ResizeMode != ResizeMode.CanResizeWithGrip) || WindowStyleEx == WindowStyle.None)
                {
                    m_maximizeButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    m_maximizeButton.Click += OnMaximizeButtonClick;
                }
            }

            if (m_closeButton != null)
            {
                if (WindowStyleEx == WindowStyle.None || NoClose)
                {
                    m_closeButton.Visibility = Visibility.Collapsed;
                }
                // Attached even when collapsed, because OnNoClosePropertyChanged can show the
                // button later; the click handler checks NoClose again.
                m_closeButton.Click += OnCloseButtonClick;
            }

            if (m_helpButton != null)
            {
                // HelpCommand is copied once here, so a command set later does not reach the
                // button.
                if (WindowStyleEx == WindowStyle.None || HelpCommand == null)
                {
                    m_helpButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    m_helpButton.Command = HelpCommand;
                }
            }

            if (m_caption != null)
            {
                if (WindowStyleEx == WindowStyle.None)
                {
                    m_caption.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The chrome's caption band matches the caption part, so that area acts as the
                    // title bar for dragging.
                    WindowChrome.GetWindowChrome(this).CaptionHeight = m_caption.Height;
                }
            }

            if (WindowStyleEx != WindowStyle.None)
            {
                // Fetched only when a caption is shown, so with None the XamlIcon callback finds
                // no container.
                m_xmalIconContainer = (ContentControl) GetTemplateChild("PART_XamlIcon");
                if (m_xmalIconContainer != null)
                {
                    m_xmalIconContainer.Content = XamlIcon;
                }
            }


            m_extraControls = (ContentControl) GetTemplateChild("PART_ExtraControls");

            if (m_extraControls != null)
            {
                m_extraControls.Content = ExtraControls;
            }
        }

        private FrameworkElement m_caption;
        private Button m_minimizeButton;
        private Button m_maximizeButton;
        private Button m_closeButton;
        private Button m_helpButton;
        private ContentControl m_xmalIconContainer;
        private ContentControl m_extraControls;

        /// <summary>
        /// True only while not maximized and while ResizeMode lets the user resize.
        /// </summary>
        public bool CanResize
        {
            get
            {
                return WindowState != WindowState.Maximized && (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip);
            }
        }


        private void OnCloseButtonClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // The handler stays attached whatever NoClose is, so the flag is checked at click
            // time.
            if (NoClose)
            {
                return;
            }

            Close();
        }

        private void OnMaximizeButtonClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // ResizeMode can change after the template hid or showed the button, so it is checked
            // at click time.
            if (ResizeMode == ResizeMode.NoResize)
            {
                return;
            }

            // Toggles maximized and normal; a minimized window becomes maximized.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void OnMinimizeButtonClick(object sender, RoutedEventArgs routedEventArgs)
        {
            if (ResizeMode == ResizeMode.NoResize)
            {
                return;
            }

            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Returns the message id for a name; backs s_newStart.
        /// </summary>
        [DllImport("user32")]
        private static extern int RegisterWindowMessage(string message);
    }
}
