using System.Windows;

using Seldavex.MvvmTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using SelviTix.Studio.ViewModels;
using SelviTix.Studio.Views;

namespace SelviTix.Studio.Services
{
    /// <summary>
    /// Provides the dialog owner that creates the message box, input box and dialog window.
    /// </summary>
    public class DialogOwner : BaseDialogOwner
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogOwner"/> class.
        /// </summary>
        public DialogOwner()
            : base(() => new MessageBoxViewModel(), () => new InputBoxViewModel(), () => new DialogWindowTemplate())
        {
        }
    }
}

namespace SelviTix.Studio.ViewModels
{
    /// <summary>
    /// Provides a implementation for a message box viewmodel.
    /// </summary>
    public partial class MessageBoxViewModel : BaseMessageBoxViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxViewModel"/> class.
        /// </summary>
        public MessageBoxViewModel()
        {
            // Takes the service factory from the application provider when the box is created, so
            // the provider must be set up before any message box is built.
            ServiceFactory = ApplicationProvider.ServiceFactory;
        }
    }
}
