/*
 * Code-behind that loads the dialog's XAML and binds it to the view model it is given.
 */
using Modules.AudBaseModule.ViewModels;

namespace Modules.AudModule.Views.AudCommon
{
    /// <summary>
    /// View of the CalibrationMessageDialogViewModel dialog.
    /// </summary>
    public partial class CalibrationMessageDialogView
    {
        public CalibrationMessageDialogView(CalibrationMessageDialogViewModel viewModel)
        {
            InitializeComponent();
            // This is set after InitializeComponent, so the loaded bindings resolve against the
            // view model.
            DataContext = viewModel;
        }
    }
}
