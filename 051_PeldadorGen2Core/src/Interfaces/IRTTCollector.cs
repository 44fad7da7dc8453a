/*
 * Raises RTTDataAvailable, with event args typed by the command type parameter.
 */
using System;
using Peldador.Gen2.Core.EventArgTypes;

namespace Peldador.Gen2.Core.Interfaces
{
    internal interface IRTTCollector<TCommandType>
    {
        event EventHandler<RTTDataAvailableEventArgs<TCommandType>> RTTDataAvailable;
    }
}
