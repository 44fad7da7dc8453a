namespace Modules.AudModule.Views.AudCommon
{
    /// <summary>
    /// View of the speech material selector dialog.
    /// </summary>
    public partial class SpeechMaterialSelectorView
    {
        public SpeechMaterialSelectorView()
        {
            InitializeComponent();
        }
    }
}
