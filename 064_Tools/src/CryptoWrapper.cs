/*
 * Two-argument Encrypt and Decrypt hand the same password and byte buffer to their three-argument
 * overloads, always passing zero as the extra argument.
 */
using System.Management;
using System.Security.Cryptography;

namespace Tools
{
    public partial class CryptoWrapper
    {
        public void Decrypt(string password, byte[] data)
        {
            Decrypt(password, data, 0);
        }

        public void Encrypt(string password, byte[] data)
        {
            Encrypt(password, data, 0);
        }
    }
}
