using System;

namespace Seldavex.MvvmTools.Services.Interfaces
{
    /// <summary>Runs the added actions once when the application exits.</summary>
    public interface IOnApplicationExitExecutor
    {
        void Add(Action<object> action, object parameter);
    }
}
