/*
 * Contract for a serializer registry keyed by command and event type. It holds one root serializer
 * for plain Message, one base serializer for each message family, and per-type serializers for
 * events, command requests and command results. Callers register serializers first and then look
 * them up by type.
 */
namespace Peldador.Gen2.Protocol
{
    internal interface IProtocol<TCommandType, TEventType>
    {
        IProtocolSerializer<Message> GetRootSerializer();
        IProtocolSerializer<DeviceEvent<TEventType>> GetBaseEventSerializer();
        /// <summary>
        /// Returns the serializer registered for this one event type, as opposed to the base one
        /// for the whole event family.
        /// </summary>
        IProtocolSerializer<DeviceEvent<TEventType>> GetEventSerializer(TEventType type);
        IProtocolSerializer<CommandRequest<TCommandType>> GetBaseCommandRequestSerializer();
        IProtocolSerializer<CommandRequest<TCommandType>> GetCommandRequestSerializer(TCommandType type);
        IProtocolSerializer<CommandResult<TCommandType>> GetBaseCommandResultSerializer();
        IProtocolSerializer<CommandResult<TCommandType>> GetCommandResultSerializer(TCommandType type);
        void RegisterRootSerializer(IProtocolSerializer<Message> serializer);
        void RegisterBaseEventSerializer(IProtocolSerializer<DeviceEvent<TEventType>> serializer);
        void RegisterEventSerializer(TEventType type, IProtocolSerializer<DeviceEvent<TEventType>> serializer);
        void RegisterBaseCommandRequestSerializer(IProtocolSerializer<CommandRequest<TCommandType>> serializer);
        void RegisterCommandRequestSerializer(TCommandType type, IProtocolSerializer<CommandRequest<TCommandType>> serializer);
        void RegisterBaseCommandResultSerializer(IProtocolSerializer<CommandResult<TCommandType>> serializer);
        void RegisterCommandResultSerializer(TCommandType type, IProtocolSerializer<CommandResult<TCommandType>> serializer);
    }
}
