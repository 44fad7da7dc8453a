using Common.Print.ViewModels.Rem;

namespace Common.Print.Views.Rem
{
    /// <summary>The settings panel of an LSM graph element: the same choices as a REM element's</summary>
    public class LsmGraphPrintSettingsView : RemResultDataPointsPrintSettingsView
    {
        public LsmGraphPrintSettingsView(RemDataPrintElementViewModel viewModel) : base(viewModel)
        {
        }
    }
}
