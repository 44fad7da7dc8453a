/*
 * Defines a device event message tagged with a caller-chosen event type, and the RootSerializer
 * subclass that reads and writes it as JSON.
 */
using System;
using System.Runtime.Serialization;


namespace Peldador.Gen2.Protocol
{
    [DataContract(Name = "DeviceEvent")]
    internal class DeviceEvent<TEventType> : Message
    {

        /// <summary>
        /// Events get MessageType.Event and no id, so Id stays 0.
        /// </summary>
        internal DeviceEvent(TEventType eventType) : base (MessageType.Event)
        {
            EventType = eventType;
        }

        [DataMember(Name = "EventType")]
        internal TEventType EventType { get; set; }
    }

    internal class DeviceEventSerializer<TEventType> : RootSerializer<DeviceEvent<TEventType>>
    {
        internal DeviceEventSerializer() : base(typeof(DeviceEvent<TEventType>))
        { }

        protected DeviceEventSerializer(Type type) : base(type)
        { }
    }
}
