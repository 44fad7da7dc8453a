/*
 * Assigns the passed context as DataContext before InitializeComponent, so the XAML's bindings see
 * it at once.
 */
using System.Windows.Controls;

namespace Modules.LsmModule.Views.LiveSpeechMap.Sidepanels
{
    public partial class LsmControls : UserControl
    {
        public LsmControls(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
