using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Common.Interfaces.ModuleInterface
{
    /// <summary>A toolbar action of a module or test.</summary>
    public interface IAction : INotifyPropertyChanged
    {
        string Description { get; }

        UIElement Icon { get; }

        ICommand Command { get; }

        bool IsEnabled { get; }

        bool IsVisible { get; }
    }
}
