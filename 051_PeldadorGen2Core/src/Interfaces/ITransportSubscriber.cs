/*
 * Callback side of the transport: NotifyCommand must return a command result, while NotifyEvent
 * only receives an event.
 */
using Peldador.Gen2.Protocol;

namespace Peldador.Gen2.Core.Interfaces
{
    internal interface ITransportSubscriber<TCommandType, TEventType>
    {
        CommandResult<TCommandType> NotifyCommand(CommandRequest<TCommandType> request);
        void NotifyEvent(DeviceEvent<TEventType> deviceEvent);
    }
}
