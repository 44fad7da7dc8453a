/*
 * Receiver side of a dispatcher: ExecuteCommand must answer a command request with a result, while
 * HandleEvent takes an event and returns nothing.
 */
using Peldador.Gen2.Protocol;

namespace Peldador.Gen2.Core.Interfaces
{
    internal interface IDispatcherSubscriber<TCommandType, TEventType>
    {
        CommandResult<TCommandType> ExecuteCommand(CommandRequest<TCommandType> cmd);
        void HandleEvent(DeviceEvent<TEventType> deviceEvent);
    }
}
