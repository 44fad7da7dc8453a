using System.ComponentModel;
using System.Windows;

namespace Common.Interfaces.ModuleInterface
{
    /// <summary>A panel beside a test's view, chosen by its icon; one at a time is active.</summary>
    public interface ISidePanel : INotifyPropertyChanged
    {
        UIElement Icon { get; }

        UIElement Panel { get; }

        bool IsActive { get; set; }

        /// <summary>While active the panel takes the keyboard, so the keys are not overridden.</summary>
        bool NeedsKeyboardInput { get; }
    }
}
