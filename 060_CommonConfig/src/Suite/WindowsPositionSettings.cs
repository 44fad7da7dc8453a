/*
 * Stores the per-user placement of the suite's windows, each as a rectangle with a maximized flag.
 * Every property starts with its own WindowsPosition, so none is null on a new instance;
 * WindowsPosition itself is a plain data holder that implements IWindowsPosition.
 */
using Common.Config.Attributes;
using Common.Interfaces.Setup;

using Seldavex.MvvmTools.Helpers.Interfaces;

using AccessRight = Common.Interfaces.Setup.SettingFlags;

namespace Common.Config.Suite
{
    [SettingFlags(AccessRight.AppUserFile)]
    public class WindowsPositionSettings : RootSettings
    {
        #region Properties
        
        /// <summary>
        /// The main window starts maximized, with a rectangle at 10,10 sized 1024 by 768; the log
        /// window starts at 5,5, sized 400 by 600.
        /// </summary>
        public WindowsPosition MainWindowPosition { get; set; } = new WindowsPosition { IsMaximized = true, Position = new System.Windows.Rect(10, 10, 1024, 768) };
        public WindowsPosition LogWindowPosition { get; set; } = new WindowsPosition { Position = new System.Windows.Rect(5, 5, 400, 600) };
        /// <summary>
        /// The remaining windows start with new Rect(), which has zero width and height at the
        /// origin.
        /// </summary>
        public WindowsPosition JournalWindowPosition { get; set; } = new WindowsPosition { Position = new System.Windows.Rect() };
        public WindowsPosition JournalSnippetsWindowPosition { get; set; } = new WindowsPosition { Position = new System.Windows.Rect() };
        public WindowsPosition MonitorVideoWindowPosition { get; set; } = new WindowsPosition { Position = new System.Windows.Rect() };
        public WindowsPosition PatientViewPosition { get; set; } = new WindowsPosition { Position = new System.Windows.Rect() };
        public WindowsPosition VRAClientPosition { get; set; } = new WindowsPosition { Position = new System.Windows.Rect() };
        #endregion Properties
    }

    /// <summary>
    /// Data Class to store window position &amp; size
    /// </summary>
    public class WindowsPosition : IWindowsPosition
    {
        #region IWindowsPosition

        /// <summary>
        /// Gets Size &amp; Location
        /// </summary>
        public System.Windows.Rect Position { get; set; }
        /// <summary>
        /// Gets whether Maximized
        /// </summary>
        public bool IsMaximized { get; set; }

        #endregion IWindowsPosition
    }
}
