/*
 * Converts between byte arrays and Base32 text over the 32-symbol alphabet in CHARS, with no
 * trailing '=' padding. The public Encode and Decode methods size their buffers and call unsafe
 * workers. The workers move bits five at a time through an int buffer, and the public methods then
 * trim the result to the count returned. Decode also accepts lowercase letters, ignores spaces,
 * tabs, line breaks and hyphens, and reads 0, 1 and 8 as O, L and B.
 */
using System;
using System.Linq;
using System.Text;

namespace Peldador.Gen2.Core.Licenses
{
    internal static class Base32
    {
        private const string CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        internal static string Encode(byte[] arrayToConvert)
        {
            if (arrayToConvert == null)
            {
                throw new ArgumentNullException("arrayToConvert", "ArrayToConvert cannot be null");
            }

            // Each character carries 5 bits, so n bytes need ceil(8n/5) characters, plus one spare
            // slot. Example: the 14 bytes of a license code give 112 bits, so ceil(22.4) = 23
            // characters, a 24-byte buffer, trimmed to 23.
            byte[] resultFromEncode = new byte[(int)Math.Ceiling(arrayToConvert.Length * 8.0 / 5.0) + 1];
            int encodeResult = Encode(arrayToConvert, arrayToConvert.Length, resultFromEncode, resultFromEncode.Length);
            Array.Resize(ref resultFromEncode, encodeResult);
            return Encoding.UTF8.GetString(resultFromEncode);
        }

        internal static byte[] Decode(string base32String)
        {
            if (string.IsNullOrEmpty(base32String))
            {
                throw new ArgumentException("Base32 string cannot be null or empty", "base32String");
            }

            // Each char is narrowed to one byte by a plain cast. A zero byte is appended because
            // the worker stops at the first zero.
            char[] data1 = base32String.ToArray();
            byte[] encoded1 = new byte[data1.Length + 1];
            for (int i = 0; i < data1.Length; i++)
            {
                encoded1[i] = (byte)data1[i];
            }
            encoded1[encoded1.Length - 1] = (byte)0;
            // Decoding never yields more bytes than there are input characters, so the input
            // length bounds the output.
            byte[] resultFromDecode = new byte[encoded1.Length];
            int decodeResult = Decode(encoded1, resultFromDecode, resultFromDecode.Length);
            Array.Resize(ref resultFromDecode, decodeResult);
            return resultFromDecode;
        }

        private static unsafe int Encode(byte[] data1, int length, byte[] result1, int bufSize)
        {
            fixed (byte* data = data1)
            fixed (byte* result = result1)
            {
                if (length < 0 || length > (1 << 28))
                {
                    return -1;
                }

                int count = 0;
                if (length > 0)
                {
                    // Bits enter at the low end of buffer and are read from the top of the unread
                    // bits, which bitsLeft counts (at most 12). When fewer than 5 remain, the next
                    // byte is shifted in; at the end, the tail is instead zero-padded up to 5
                    // bits. Example: byte 0xFF gives index 31 ('7'), then the remaining 111 is
                    // padded to 11100 = 28 ('4'), so the result is "74".
                    int buffer = data[0];
                    int next = 1;
                    int bitsLeft = 8;
                    while (count < bufSize && (bitsLeft > 0 || next < length))
                    {
                        if (bitsLeft < 5)
                        {
                            if (next < length)
                            {
                                buffer <<= 8;
                                buffer |= data[next++] & 0xFF;
                                bitsLeft += 8;
                            }
                            else
                            {
                                int padding = 5 - bitsLeft;
                                buffer <<= padding;
                                bitsLeft += padding;
                            }
                        }
                        int index = 0x1F & (buffer >> (bitsLeft - 5));
                        bitsLeft -= 5;
                        result[count++] = (byte)CHARS[index];
                    }
                }
                return count;
            }
        }

        private static unsafe int Decode(byte[] encoded1, byte[] result1, int bufSize)
        {
            fixed (byte* encoded = encoded1)
            fixed (byte* result = result1)
            {
                int buffer = 0;
                int bitsLeft = 0;
                int count = 0;
                for (byte* current = encoded; count < bufSize && *current != 0; current++)
                {
                    byte ch = *current;

                    // Skip whitespace and separators
                    if (ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n' || ch == '-')
                    {
                        continue;
                    }

                    buffer <<= 5;

                    // Commonly mistyped characters
                    if (ch == '0')
                    {
                        ch = (byte)'O';
                    }
                    else if (ch == '1')
                    {
                        ch = (byte)'L';
                    }
                    else if (ch == '8')
                    {
                        ch = (byte)'B';
                    }

                    // Letters map through their low five bits: 'A' (0x41) and 'a' (0x61) both give
                    // 1, and minus 1 that is 0. Digits '2'..'7' (50..55) minus 24 give 26..31.
                    // Both match positions in CHARS.
                    if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z'))
                    {
                        ch = (byte)((ch & 0x1F) - 1);
                    }
                    else if (ch >= '2' && ch <= '7')
                    {
                        ch -= 24;
                    }
                    else
                    {
                        // Any other character stops decoding with -1.
                        return -1;
                    }

                    buffer |= ch;
                    bitsLeft += 5;
                    // A byte is emitted each time 8 bits collect, and fewer than 8 leftover bits
                    // at the end are dropped. Example: "74" gives 31, then 31<<5|28 = 1020 with 10
                    // bits, so 1020>>2 = 255 restores 0xFF. Bits pushed out of the int are never
                    // read, since bitsLeft stays below 13.
                    if (bitsLeft >= 8)
                    {
                        result[count++] = (byte)(buffer >> (bitsLeft - 8));
                        bitsLeft -= 8;
                    }
                }

                if (count < bufSize)
                {
                    result[count] = (byte)'0';
                }
                return count;
            }
        }
    }
}
