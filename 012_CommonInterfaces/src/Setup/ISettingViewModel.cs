using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Setup
{
    /// <summary>
    /// One editable setting on a setup tab: its label, group, editor and access level.
    /// </summary>
    public interface ISettingViewModel : INotifyPropertyChanged
    {
        string Name { get; }

        string Group { get; }

        /// <summary>
        /// The editor, whose DataContext is this view model.
        /// </summary>
        UIElement View { get; }

        /// <summary>
        /// The lowest access level that sees this setting.
        /// </summary>
        AccessLevel AccessLevel { get; set; }

        /// <summary>
        /// Whether this setting belongs to <paramref name="settings"/>.
        /// </summary>
        bool Contains(ISettings settings);
    }
}
