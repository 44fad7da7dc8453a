using System.Windows.Controls;

namespace Modules.VoModule.Views
{
    /// <summary>
    /// The stored ear images with their DrumBeat.ai state and reply.
    /// </summary>
    public partial class VoTestView : UserControl
    {
        public VoTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
