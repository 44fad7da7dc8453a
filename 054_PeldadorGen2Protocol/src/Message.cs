/*
 * Common base for every protocol message: a MessageType and an integer Id, serialized under the
 * names Type and Id.
 */
using System;
using System.Collections.Concurrent;

namespace Peldador.Gen2.Protocol
{
    [System.Runtime.Serialization.DataContract(Name = "Message")]
    
    internal class Message
    {
        [System.Runtime.Serialization.DataMember(Name = "Type")]
        internal MessageType Type { get; set; }
        [System.Runtime.Serialization.DataMember(Name = "Id")]
        internal Int32 Id { get; set; }

        internal Message(MessageType type, Int32 id)
        {
            this.Id = id;
            this.Type = type;
        }
        /// <summary>
        /// Leaves Id at its default of 0.
        /// </summary>
        internal Message(MessageType type)
        {         
            this.Type = type;
        }
    }
}
