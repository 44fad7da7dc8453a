using System.Windows.Controls;

namespace Modules.VoModule.Views.Setup
{
    /// <summary>
    /// Camera choice, video quality and the DrumBeat.ai settings of the video otoscopy module.
    /// </summary>
    public partial class VoSetupView : Grid
    {
        public VoSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
