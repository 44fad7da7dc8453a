using System.ComponentModel;
using System.Windows.Media;

namespace Common.SelviTixUiElements.Module.ViewModels.Common
{
    /// <summary>
    /// One curve drawn on a module's graph.
    /// </summary>
    public interface ICurveViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A colour that replaces the curve's own; null draws it in its own colour.
        /// </summary>
        Color? Color { get; set; }

        /// <summary>
        /// Drawn stressed, e.g. while the pointer is over its legend entry.
        /// </summary>
        bool IsHighlighted { get; set; }
    }
}
