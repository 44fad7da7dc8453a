/*
 * Snippets window that remembers where it was placed. The position settings are fetched once, when
 * events are subscribed. Closing stores the window's current position into them. Loading restores
 * a stored position or, when none is stored, opens a 450 by 540 window near the mouse pointer.
 * Without settings, nothing is stored on close.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Windows;
using System.Windows.Input;
using SelviTix.Studio.ViewModels.Journal;
using Common.SybeVel.Controls;
using Common.SuiteTools;
using Common.Config.Suite;

namespace SelviTix.Studio.Views
{
	/// <summary>
	/// Interaction logic for JournalSnippets.xaml
	/// </summary>
	public partial class JournalSnippets : StyledWindow
	{
        public JournalSnippets()
        {
            SubscribeEvents();
            InitializeComponent();
        }

        public JournalSnippets(object dataContext)
        {
            DataContext = dataContext;
            SubscribeEvents();
            InitializeComponent();
        }
        void SubscribeEvents()
        {
            var windowsPositionSettings = SuiteProps.GetSetting<WindowsPositionSettings>();
            Closing += (s, e) =>
            {
                if (windowsPositionSettings == null) return;
                windowsPositionSettings.JournalSnippetsWindowPosition.Position = WindowsPositionHelper.GetStorePosition(this);

            };

            Loaded += (s, e) =>
            {
                if (windowsPositionSettings != null && windowsPositionSettings.JournalSnippetsWindowPosition.Position != default)
                {
                    WindowsPositionHelper.RecallPosition(
                        windowsPositionSettings.JournalSnippetsWindowPosition.Position, this, true);
                }
                else
                {
                    // Mouse.GetPosition is relative to this window, so PointToScreen turns it into
                    // screen coordinates; the window then lands 60 to the right of and 20 above
                    // the pointer.
                    var mouseLocation = this.PointToScreen(Mouse.GetPosition(this));
                    WindowsPositionHelper.RecallPosition(new Rect(mouseLocation.X + 60, mouseLocation.Y - 20, 450, 540), this, true);
                }
            };
        }
	}
}
