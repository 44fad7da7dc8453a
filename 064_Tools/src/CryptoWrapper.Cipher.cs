using System;
using System.Security.Cryptography;
using System.Text;

namespace Tools
{
    /// <summary>
    /// Rest of CryptoWrapper: AES in counter mode with a key hashed from the password. The key
    /// stream is XORed over data from offset on, so the length stays and the same call reverses
    /// itself.
    /// </summary>
    public partial class CryptoWrapper
    {
        public void Decrypt(string password, byte[] data, int offset)
        {
            Transform(password, data, offset);
        }

        public void Encrypt(string password, byte[] data, int offset)
        {
            Transform(password, data, offset);
        }

        private static void Transform(string password, byte[] data, int offset)
        {
            byte[] key;
            using (SHA256 sha = SHA256.Create())
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(password));

            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = key;

                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] counter = new byte[16];
                    byte[] stream = new byte[16];
                    for (int i = offset; i < data.Length; i++)
                    {
                        int n = (i - offset) % 16;
                        if (n == 0)
                        {
                            BitConverter.GetBytes((long)(i - offset) / 16).CopyTo(counter, 0);
                            encryptor.TransformBlock(counter, 0, 16, stream, 0);
                        }
                        data[i] ^= stream[n];
                    }
                }
            }
        }
    }
}
