using System;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Commands
{
    /// <summary>
    /// A command that runs the given action with the command parameter.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> m_execute;
        private readonly Func<bool> m_canExecute;

        public Command(Action<object> execute)
        {
            m_execute = execute;
        }

        public Command(Action execute)
            : this(_ => execute())
        {
        }

        /// <summary>
        /// A command with a parameter that can run while <paramref name="canExecute"/> returns true.
        /// </summary>
        public Command(Action<object> execute, Func<bool> canExecute)
            : this(execute)
        {
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// A command that can run while <paramref name="canExecute"/> returns true.
        /// </summary>
        public Command(Action execute, Func<bool> canExecute)
            : this(execute)
        {
            m_canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return m_canExecute?.Invoke() ?? true;
        }

        /// <summary>Has the command's users ask CanExecute again.</summary>
        public void Update()
        {
            CommandManager.InvalidateRequerySuggested();
        }

        public void Execute(object parameter)
        {
            m_execute(parameter);
        }
    }
}
