using System.Windows;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Controls
{
    /// <summary>
    /// View model that owns its view: the view is made by GenerateView on first use and kept.
    /// </summary>
    public class BaseViewModel : PropertyChangeHelper, IViewModel
    {
        private FrameworkElement m_view;

        public FrameworkElement View => m_view ??= GenerateView();

        /// <summary>
        /// Null for a view model without a view of its own.
        /// </summary>
        protected virtual FrameworkElement GenerateView() => null;
    }
}
