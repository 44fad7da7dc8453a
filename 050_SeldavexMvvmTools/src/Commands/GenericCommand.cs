using System;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Commands
{
    /// <summary>
    /// A command that runs with its parameter as a <typeparamref name="T"/>; CanExecute is asked
    /// again whenever WPF requeries the commands.
    /// </summary>
    public class GenericCommand<T> : GenericManualCommand<T>, ICommand
    {
        public GenericCommand(Action<T> execute, Func<T, bool> canExecute = null)
            : base(execute, canExecute)
        {
        }

        event EventHandler ICommand.CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
