using System;
using Peldador.Gen2.Protocol;

namespace Peldador.Gen2.Core.Interfaces
{
    /// <summary>
    /// Sends one asynchronous command at a time and reports its progress.
    /// </summary>
    internal interface IAsyncCommandsHandler<TCommandType>
    {
        event EventHandler AsyncCommandError;
        void SendAsyncCommand(CommandRequest<TCommandType> command, Action<int> notifyExecutionProgress);
    }
}
