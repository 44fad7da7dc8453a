using Seldavex.MvvmTools;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.ViewModels
{
    /// <summary>
    /// Provides a implementation for an input box viewmodel.
    /// </summary>
    public class InputBoxViewModel : BaseInputBoxViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InputBoxViewModel"/> class.
        /// </summary>
        public InputBoxViewModel()
        {
            // The input box takes its service factory from the application provider in the same
            // way, so the provider must be set up first.
            ServiceFactory = ApplicationProvider.ServiceFactory;
        }
    }
}
