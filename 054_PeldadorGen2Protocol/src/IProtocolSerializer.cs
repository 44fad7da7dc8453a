/*
 * Converts a message of type T to a string payload and back.
 */
namespace Peldador.Gen2.Protocol
{
    internal interface IProtocolSerializer<T>
    {
        string Write(T cmd);

        T Read(string payload);
    }
}
