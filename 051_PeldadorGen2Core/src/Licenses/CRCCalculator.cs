using System;

namespace Peldador.Gen2.Core.Licenses
{
    /// <summary>
    /// CRC-8 with polynomial 0x07, initial value 0, no reflection and no final XOR.
    /// </summary>
    internal static class CRCCalculator
    {
        /// <summary>
        /// Calculates the one byte CRC with polinomy 0x07.
        /// </summary>
        /// <param name="data">An array contains all the data needed for CRC calculation.</param>
        /// <param name="bytesNumberForCRC">The data number which is needed for CRC calculation.</param>
        /// <returns>The one byte CRC value</returns>
        internal static byte CalculateCRC(byte[] data, int bytesNumberForCRC)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "data cannot be null");
            }

            if (data.Length == 0)
            {
                throw new ArgumentException("Data cannot be empty", "data");
            }

            if (bytesNumberForCRC <= 0)
            {
                throw new ArgumentException(string.Format("Bytes number to calculate CRC cannot be {0}", bytesNumberForCRC), "bytesNumberForCRC");
            }

            byte value = 0;
            // bytesNumberForCRC must not exceed data.Length. Callers pass LICENSE_SIZE - 1 so that
            // the last byte, which holds the CRC itself, is excluded.
            for (int i = 0; i < bytesNumberForCRC; i++)
            {
                value = GetCRC(value, data[i]);
            }

            return value;
        }

        /// <summary>
        /// Calculates the CRC for the input data.
        /// If previous crc and data input are 0s the result is 0.
        /// </summary>
        /// <param name="previousCRC"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static byte GetCRC(byte previousCRC, byte data)
        {
            var crcTable = new byte[256]; // contains computed crcs for every possible byte

            // Each table entry is the CRC of that single byte, shifted out MSB first.
            for (int dividend = 0; dividend < 256; dividend++)
            {
                byte currentByte = (byte)dividend;

                // repeat 8 times
                for (int bit = 0; bit < 8; bit++)
                {
                    byte mask = 0;

                    // do the XOR with the poly if MSB is 1 ?
                    if ((currentByte & 0x80) != 0)
                    {
                        mask = 0x07; // 0x07 = 0000.0111
                    }
                    // The shift is done in int, and the cast to byte drops the bit that was
                    // shifted out.
                    currentByte = (byte)((currentByte << 1) ^ mask);
                }
                crcTable[dividend] = (byte)(currentByte & 0xFF); // computed crc
            }
            // Table-driven step: the new CRC is table[previous ^ data].
            return (byte)(crcTable[(previousCRC ^ data)] & 0xFF);
        }
    }
}
