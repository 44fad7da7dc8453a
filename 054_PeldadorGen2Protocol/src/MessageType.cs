/*
 * Enumerates message kinds and command outcomes; None and NONE come first, so each is its enum's
 * default value 0.
 */
namespace Peldador.Gen2.Protocol
{
    internal enum MessageType
    {
        None,
        CommandRequest,
        CommandResult,
        Event
    }

    internal enum ProtocolReturnValue
    {
        NONE,
        SUCCESS,
        UNKNOWN,
        BUSY,
        EXE_ERROR,
        BAD_STATE,
        BAD_PARAM,
        EXE_PENDING,
        HW_ERROR
    }
}
