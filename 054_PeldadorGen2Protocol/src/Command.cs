/*
 * Abstract base for command messages: it adds a serialized CommandType of the caller's chosen type
 * to Message, with one constructor that leaves Id at its default and one that sets it.
 */
using System.Runtime.Serialization;

namespace Peldador.Gen2.Protocol
{
    [DataContract(Name = "Command")]
    internal abstract class Command<TCommandType> : Message
    {
        protected Command(TCommandType cmdType, MessageType msgType)
            : base(msgType)
        {
            CommandType = cmdType;
        }

        protected Command(TCommandType cmdType, MessageType msgType, int requestId)
            : base(msgType, requestId)
        {
            CommandType = cmdType;
        }

        [DataMember(Name = "CommandType")]
        internal TCommandType CommandType { get; set; }
    }
}
