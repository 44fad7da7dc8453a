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

        public Command(Action<object> execute)
        {
            m_execute = execute;
        }

        public Command(Action execute)
            : this(_ => execute())
        {
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_execute(parameter);
        }
    }
}
