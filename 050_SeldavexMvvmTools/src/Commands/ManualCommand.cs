/*
 * Wraps a parameterless action as a WPF command whose enabled state is asked again only when
 * Update raises CanExecuteChanged, not when CommandManager requeries.
 */
using System;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Commands
{
    /// <summary>
    /// A command whose CanExecute is asked again only when Update is called.
    /// </summary>
    public class ManualCommand : ICommand
    {
        private readonly Action m_execute;
        private readonly Func<bool> m_canExecute;

        public ManualCommand(Action execute, Func<bool> canExecute = null)
        {
            m_execute = execute;
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Without a predicate the command is always enabled, and the parameter is ignored.
        /// </summary>
        public bool CanExecute(object parameter) => m_canExecute?.Invoke() ?? true;

        public void Execute(object parameter)
        {
            // The predicate is checked again here, so calling Execute directly while disabled does
            // nothing.
            if (CanExecute(parameter))
                m_execute?.Invoke();
        }

        /// <summary>Raises CanExecuteChanged.</summary>
        public void Update() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
