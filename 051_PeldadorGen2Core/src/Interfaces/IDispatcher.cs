/*
 * Declares a generic dispatcher contract that opens and closes a communication channel, sends
 * commands and events, and routes incoming command and event types to registered subscribers.
 * Three events report send, receive and protocol errors.
 */
using System;
using Peldador.Gen2.Protocol;

namespace Peldador.Gen2.Core.Interfaces
{
    internal interface IDispatcher<TCommandType, TEventType>
    {
        event EventHandler SendError;
        event EventHandler ReceiveError;
        event EventHandler ProtocolError;
        void OpenCommunicationChannel();
        void CloseCommunicationChannel();
        CommandResult<TCommandType> SendCommand(CommandRequest<TCommandType> cmd);
        void SendEvent(DeviceEvent<TEventType> ev);
        /// <summary>
        /// Subscriptions are keyed by a command or event type value. UnsubscribeFromEvents takes no
        /// type argument, so it can only name a subscriber as a whole.
        /// </summary>
        void SubscribeToCommand(TCommandType cmdType, IDispatcherSubscriber<TCommandType, TEventType> subscriber);
        void SubscribeToEvent(TEventType eventType, IDispatcherSubscriber<TCommandType, TEventType> subscriber);
        void UnsubscribeFromEvents(IDispatcherSubscriber<TCommandType, TEventType> subscriber);
    }
}
