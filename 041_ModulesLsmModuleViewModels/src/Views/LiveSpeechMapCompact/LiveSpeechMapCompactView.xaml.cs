/*
 * Sets DataContext from the optional argument before loading the XAML, so bindings resolve against
 * it at once.
 */
using System.Windows.Controls;

namespace Modules.LsmModule.Views.LiveSpeechMapCompact
{
    public partial class LiveSpeechMapCompactView : UserControl
    {
        public LiveSpeechMapCompactView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
