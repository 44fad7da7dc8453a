/*
 * Dictionary-backed implementation of IProtocol. The root and the three base serializers sit in
 * plain fields that Register overwrites and Get returns as is, which is null if never registered.
 * Per-type serializers live in three dictionaries created in the constructor. Each key may be
 * registered once, and looking up an unregistered key throws, so every type must be registered
 * before its Get call.
 */
using System.Collections.Generic;


namespace Peldador.Gen2.Protocol
{
    internal class Protocol<TCommandType, TEventType> : IProtocol<TCommandType, TEventType>
    {
        /// <summary>
        /// Serializer for the plain Message header; null until RegisterRootSerializer is called.
        /// </summary>
        private IProtocolSerializer<Message> m_rootSerializer;

        private IProtocolSerializer<DeviceEvent<TEventType>> m_baseEventSerializer;

        private IProtocolSerializer<CommandRequest<TCommandType>> m_baseCommandRequestSerializer; 

        private IProtocolSerializer<CommandResult<TCommandType>> m_baseCommandResultSerializer;

        /// <summary>
        /// Keyed by event type; filled only through RegisterEventSerializer.
        /// </summary>
        private Dictionary<TEventType, IProtocolSerializer<DeviceEvent<TEventType>>> m_eventSerializers;

        /// <summary>
        /// Requests and results are kept in separate maps, so one command type can have a different
        /// serializer for each direction.
        /// </summary>
        private Dictionary<TCommandType, IProtocolSerializer<CommandRequest<TCommandType>>> m_commandRequestSerializers;

        private Dictionary<TCommandType, IProtocolSerializer<CommandResult<TCommandType>>> m_commandResultSerializers;

        internal Protocol()
        {
            m_eventSerializers = new Dictionary<TEventType, IProtocolSerializer<DeviceEvent<TEventType>>>();
            m_commandRequestSerializers = new Dictionary<TCommandType, IProtocolSerializer<CommandRequest<TCommandType>>>();
            m_commandResultSerializers = new Dictionary<TCommandType, IProtocolSerializer<CommandResult<TCommandType>>>();
        }

        public IProtocolSerializer<Message> GetRootSerializer()
        {
            return m_rootSerializer;
        }
        public IProtocolSerializer<DeviceEvent<TEventType>> GetBaseEventSerializer()
        {
            return m_baseEventSerializer;
        }
        public IProtocolSerializer<DeviceEvent<TEventType>> GetEventSerializer(TEventType type)
        {
            // The indexer throws KeyNotFoundException when no serializer was registered for type,
            // unlike the base getters, which return null.
            return m_eventSerializers[type];
        }
        public IProtocolSerializer<CommandRequest<TCommandType>> GetBaseCommandRequestSerializer()
        {
            return m_baseCommandRequestSerializer;
        }
        public IProtocolSerializer<CommandRequest<TCommandType>> GetCommandRequestSerializer(TCommandType type)
        {
            return m_commandRequestSerializers[type];
        }
        public IProtocolSerializer<CommandResult<TCommandType>> GetBaseCommandResultSerializer()
        {
            return m_baseCommandResultSerializer;
        }
        public IProtocolSerializer<CommandResult<TCommandType>> GetCommandResultSerializer(TCommandType type)
        {
            return m_commandResultSerializers[type];
        }

        public void RegisterRootSerializer(IProtocolSerializer<Message> serializer)
        {
            // Replaces any earlier root serializer; a null argument is stored as is.
            m_rootSerializer = serializer;
        }
        public void RegisterBaseEventSerializer(IProtocolSerializer<DeviceEvent<TEventType>> serializer)
        {
            m_baseEventSerializer = serializer;
        }
        public void RegisterEventSerializer(TEventType type, IProtocolSerializer<DeviceEvent<TEventType>> serializer)
        {
            // Dictionary.Add throws ArgumentException if this event type is already registered, so
            // a second registration fails instead of overwriting the first.
            m_eventSerializers.Add(type, serializer);
        }
        public void RegisterBaseCommandRequestSerializer(IProtocolSerializer<CommandRequest<TCommandType>> serializer)
        {
            m_baseCommandRequestSerializer = serializer;
        }
        public void RegisterCommandRequestSerializer(TCommandType type, IProtocolSerializer<CommandRequest<TCommandType>> serializer)
        {
            // Same duplicate rule as for events: registering a command type twice for requests
            // throws, while that type may still be registered once for results.
            m_commandRequestSerializers.Add(type, serializer);
        }
        public void RegisterBaseCommandResultSerializer(IProtocolSerializer<CommandResult<TCommandType>> serializer)
        {
            m_baseCommandResultSerializer = serializer;
        }
        public void RegisterCommandResultSerializer(TCommandType type, IProtocolSerializer<CommandResult<TCommandType>> serializer)
        {
            m_commandResultSerializers.Add(type, serializer);
        }

    }
}
