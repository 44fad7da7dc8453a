using System;
using System.Globalization;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Commands
{
    /// <summary>
    /// A command that runs with its parameter as a <typeparamref name="T"/>; CanExecute is asked
    /// again only when Update is called.
    /// </summary>
    public class GenericManualCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;
        private readonly Func<T, bool> m_canExecute;

        public GenericManualCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            m_execute = execute;
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// A parameter of another type (e.g. the text "True" from XAML) is converted; null gives
        /// the default value.
        /// </summary>
        private static T ToParameter(object parameter)
        {
            if (parameter is T value)
                return value;
            if (parameter is IConvertible)
                return (T)System.Convert.ChangeType(parameter, typeof(T), CultureInfo.InvariantCulture);
            return default;
        }

        public bool CanExecute(object parameter) => m_canExecute?.Invoke(ToParameter(parameter)) ?? true;

        public void Execute(object parameter)
        {
            var value = ToParameter(parameter);
            if (m_canExecute == null || m_canExecute(value))
                m_execute?.Invoke(value);
        }

        /// <summary>Raises CanExecuteChanged.</summary>
        public void Update() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
