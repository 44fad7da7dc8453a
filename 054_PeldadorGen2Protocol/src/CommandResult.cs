/*
 * Defines the reply to a command, carrying a ProtocolReturnValue and the request id in Message.Id,
 * plus its JSON serializer.
 */
using System;
using System.Runtime.Serialization;

namespace Peldador.Gen2.Protocol
{
    [DataContract(Name = "CommandResult")]
    internal class CommandResult<TCommandType> : Command<TCommandType>
    {
        /// <summary>
        /// Unlike a request, a result always takes a request id, which the base constructor stores
        /// as Id.
        /// </summary>
        internal CommandResult(TCommandType id, ProtocolReturnValue returnValue, int requestId) : base(id, MessageType.CommandResult, requestId)
        {
            ReturnValue = returnValue;
        }

        [DataMember(Name = "ReturnValue")]
        internal ProtocolReturnValue ReturnValue
        {
            get;
            set;
        }
    }

    internal class CommandResultSerializer<TCommandType> : RootSerializer<CommandResult<TCommandType>>
    {
        internal CommandResultSerializer() : base(typeof(CommandResult<TCommandType>))
        { }

        /// <summary>
        /// Lets a derived serializer pass its own result type to RootSerializer.
        /// </summary>
        protected CommandResultSerializer(Type type) : base(type)
        { }
    }
}
