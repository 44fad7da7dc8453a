/*
 * Sets the data context to the given object before InitializeComponent loads the XAML, so bindings
 * resolve against it from the start.
 */
using System.Windows.Controls;

namespace Modules.LsmModule.Views.LiveSpeechMap
{
    public partial class LiveSpeechMapView : UserControl
    {
        public LiveSpeechMapView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
