/*
 * Defines the request side of a command and its JSON serializer, which hands the concrete type to
 * RootSerializer so that reading yields a CommandRequest.
 */
using System;
using System.Runtime.Serialization;

namespace Peldador.Gen2.Protocol
{
    [DataContract(Name = "CommandRequest")]
    internal class CommandRequest<TCommandType> : Command<TCommandType>
    {
        /// <summary>
        /// Type is fixed to CommandRequest and Id is left at 0.
        /// </summary>
        internal CommandRequest(TCommandType id)
            : base(id, MessageType.CommandRequest)
        {
        }
    }

    internal class CommandRequestSerializer<TCommandType> : RootSerializer<CommandRequest<TCommandType>>
    {
        internal CommandRequestSerializer() : base(typeof(CommandRequest<TCommandType> ))
        {}

        protected CommandRequestSerializer(Type type) : base(type)
        {}
    }
}
