/*
 * Transport contract for sending commands, which return a result, and events, which return
 * nothing. Subscribe takes one subscriber, and Unsubscribe takes no argument, so it cannot name
 * which subscriber to drop. Two events report result-sending and message-reading failures.
 */
using System;
using Peldador.Gen2.Protocol;

namespace Peldador.Gen2.Core.Interfaces
{
    internal interface ITransportLayer<TCommandType, TEventType>
    {
        event EventHandler CommandResultSendError;
        event EventHandler MessageReadingError;
        
        CommandResult<TCommandType> SendCommand(CommandRequest<TCommandType> cmd);
        void SendEvent(DeviceEvent<TEventType> ev);
        void Subscribe(ITransportSubscriber<TCommandType, TEventType> subscriber);
        void Unsubscribe();
    }
}
