using System.Windows;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Window that a styled window derives from: a XAML icon, a window style, a help command and
    /// a NoClose flag that a derived chrome can show. Used as is, it is a plain window.
    /// </summary>
    public class BaseStyledWindow : Window
    {
        public virtual FrameworkElement XamlIcon { get; set; }

        public virtual WindowStyle WindowStyleEx
        {
            get => WindowStyle;
            set => WindowStyle = value;
        }

        public virtual ICommand HelpCommand { get; set; }

        public virtual bool NoClose { get; set; }
    }
}
