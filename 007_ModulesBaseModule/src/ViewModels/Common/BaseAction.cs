/*
 * Pairs a command with a description and an icon, and lets its IsEnabled and IsVisible follow a
 * bool property on another object named by a WPF Binding. The constructor reads each bound
 * property once through reflection, using the binding's Source and Path.Path. It then listens to
 * the source's PropertyChanged and reads the value again whenever a change with that property name
 * arrives.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Common {
    public class BaseAction : PropertyChangeHelper, IAction {
        /// <summary>
        /// Both flags start true and stay true when no binding is given or its path names no
        /// property on the source.
        /// </summary>
        private bool m_isEnabled = true;
        private bool m_isVisible = true;
        public string Description { get; }
        public System.Windows.UIElement Icon { get; }

        public Binding IsEnabledBinding { get; }
        /// <summary>
        /// Kept only for the change handler.
        /// </summary>
        private Binding IsVisibleBinding { get; }

        public ICommand Command { get; }

        public bool IsEnabled {
            get => m_isEnabled;
            set => SetProperty(value, ref m_isEnabled);
        }

        public bool IsVisible {
            get => m_isVisible;
            set => SetProperty(value, ref m_isVisible);
        }
       
        public BaseAction(string description, ICommand command, System.Windows.UIElement icon = null, Binding isEnabledBinding = null, Binding isVisibleBinding = null) {
            Description = description;
            Icon = icon;
            Command = command;
            IsVisibleBinding = isVisibleBinding;
            IsEnabledBinding = isEnabledBinding;
            // The binding source must implement INotifyPropertyChanged, or the cast throws. The
            // path is looked up as a single property name, so a dotted path finds no property and
            // leaves the flag unchanged.
            if(IsEnabledBinding != null) {
                ((INotifyPropertyChanged)IsEnabledBinding.Source).PropertyChanged += OnEnabledPropertyChanged;
                var prop = IsEnabledBinding.Source.GetType().GetProperty(IsEnabledBinding.Path.Path);
                // The bound property must return a bool, or the cast throws.
                if(prop != null) IsEnabled = (bool)prop.GetValue(IsEnabledBinding.Source);
            }
            if(IsVisibleBinding != null) {
                ((INotifyPropertyChanged)IsVisibleBinding.Source).PropertyChanged += OnVisibilityPropertyChanged;
                var prop = IsVisibleBinding.Source.GetType().GetProperty(IsVisibleBinding.Path.Path);
                if(prop != null) IsVisible = (bool)prop.GetValue(IsVisibleBinding.Source);
            }
        }

        private void OnEnabledPropertyChanged(object sender, PropertyChangedEventArgs args) {
            // Changes to other properties of the source are ignored.
            if(args.PropertyName == IsEnabledBinding.Path.Path) {
                var prop = IsEnabledBinding.Source.GetType().GetProperty(IsEnabledBinding.Path.Path);
                if (prop != null) IsEnabled = (bool)prop.GetValue(IsEnabledBinding.Source);
            }
        }

        private void OnVisibilityPropertyChanged(object sender, PropertyChangedEventArgs args) {
            if(args.PropertyName == IsVisibleBinding.Path.Path) {
                var prop = IsVisibleBinding.Source.GetType().GetProperty(IsVisibleBinding.Path.Path);
                if (prop != null) IsVisible = (bool)prop.GetValue(IsVisibleBinding.Source);
            }
        }
    }
}
