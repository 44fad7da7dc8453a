/*
 * A message-box view model whose view is a MessageBoxView.
 */
using Seldavex.MvvmTools.Controls;
using SelviTix.Studio.Views;

namespace SelviTix.Studio.ViewModels
{
    public partial class MessageBoxViewModel : BaseMessageBoxViewModel
    {
        protected override System.Windows.FrameworkElement GenerateView() => new MessageBoxView(this);
    }
}
