/*
 * A WPF user control for overlay settings that gets its binding context from whoever constructs
 * it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.AudModule.Views.WordRecognition.SidePanels
{
    /// <summary>
    /// Side panel for Word Recognition overlay settings.
    /// </summary>
    public partial class WordRecognitionOverlaysSidePanel : UserControl
    {
        public WordRecognitionOverlaysSidePanel(object context)
        {
            // Assigned before InitializeComponent, so bindings created while the XAML loads
            // already resolve against the supplied context.
            DataContext = context;
            InitializeComponent();
        }

        /// <summary>
        /// Private and leaves DataContext unset, so it is inherited from the parent element.
        /// </summary>
        WordRecognitionOverlaysSidePanel()
        {
            InitializeComponent();
        }
    }
}
