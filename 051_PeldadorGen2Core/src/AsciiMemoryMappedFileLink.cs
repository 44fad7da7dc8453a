/*
 * Supplies ASCII string-to-byte conversion to the base memory-mapped file link, which is built
 * with the ASCII message encoding type.
 */
using System.Text;

namespace Peldador.Gen2.Core
{
    internal class ASCIIMemoryMappedFileLink : MemoryMappedFileLink
    {
        private Encoding m_encoding;
        internal ASCIIMemoryMappedFileLink(string fileName, string mutexId, bool isMasterProcess, int maxRowsNumber, int rowLength) : base(fileName, mutexId, isMasterProcess, maxRowsNumber, rowLength, MessageEncodingType.ASCII)
        {
            // Exception fallbacks make GetBytes and GetString throw on non-ASCII input instead of
            // substituting a replacement character.
            m_encoding = Encoding.GetEncoding("ASCII", new EncoderExceptionFallback(), new DecoderExceptionFallback());
        }

        protected override byte[] GetBytes(string data)
        {
            return m_encoding.GetBytes(data);
        }

        protected override string GetString(byte[] data)
        {
            return m_encoding.GetString(data);
        }
    }
}
