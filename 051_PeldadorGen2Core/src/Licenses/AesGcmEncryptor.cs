using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using System;
using System.Linq;

namespace Peldador.Gen2.Core.Licenses
{
    /// <summary>
    /// Wraps AES-GCM for license arrays. The output is the ciphertext, then a 4-byte tag, then the
    /// 2 associated bytes in clear. An 8-byte license therefore becomes 8 + 4 + 2 = 14 bytes.
    /// </summary>
    internal static class AesGcmEncryptor
    {
        private const int TAG_LENGTH = 4; // 4 bytes (32 bit) - used bits: TAG_LENGTH * 8
        private const ushort ENCRYPTION_KEY_SIZE = 16; // 16 bytes (128 bit) - used bits: ENCRYPTION_KEY_SIZE * 8

        /// <summary>
        /// Resize the array to a defined length and put the origina array at the end, padding the remaining positions with zeroes.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static byte[] GetPaddedEncryptionKey(byte[] key)
        {
            // A key longer than 16 bytes is rejected, not truncated, so a serial number of more
            // than 16 UTF-8 bytes cannot be used as a key.
            if (key.Length > ENCRYPTION_KEY_SIZE)
            {
                throw new ArgumentException(string.Format("Key too long. Key length:{0} - maximum length: {1}", key.Length, ENCRYPTION_KEY_SIZE));
            }

            byte[] paddedKey = new byte[ENCRYPTION_KEY_SIZE]; // An array of KEY_SIZE bytes - fill-in with 0s
            // The key is right-aligned. A 5-byte key fills indices 11..15, and indices 0..10 stay
            // zero. Both directions pad the same way, so one key string always gives one AES key.
            Array.Copy(key, 0, paddedKey, paddedKey.Length - key.Length, key.Length);
            return paddedKey;
        }

        internal static byte[] EncryptArray(byte[] arrayToEncrypt, byte[] key, byte[] nonce, byte[] associatedText)
        {
            if (arrayToEncrypt == null)
            {
                throw new ArgumentNullException("arrayToEncrypt", "arrayToEncrypt parameter cannot be null");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key", "key parameter cannot be null");
            }
            if (nonce == null)
            {
                throw new ArgumentNullException("nonce", "nonce parameter cannot be null");
            }
            if (associatedText == null)
            {
                throw new ArgumentNullException("associatedText", "associatedText parameter cannot be null");
            }
            // Check for empty arrays
            if (arrayToEncrypt.Length == 0 || key.Length == 0 || nonce.Length == 0)
            {
                throw new ArgumentException("No parameter can have length 0");
            }
            // Exactly 2 associated bytes are required, because DecryptArray strips that many
            // trailing bytes before decrypting. This length is part of the code format.
            if (associatedText.Length != 2)
            {
                throw new ArgumentException("associatedText must be 2 bytes length", "associatedText");
            }

            byte[] paddedKey = GetPaddedEncryptionKey(key);
            // The associated bytes are appended after the tag, in their given order. Readers take
            // the last byte as the nonce and the one before it as the CRC.
            byte[] encryptedArray = PerformAesGcmEncryption(arrayToEncrypt, paddedKey, nonce, associatedText);
            // Append associatedText to the encrypted array - it's neede for decryption using a C# library on PC!
            foreach (byte associatedByte in associatedText)
            {
                encryptedArray = encryptedArray.Append(associatedByte).ToArray();
            }
            return encryptedArray;
        }

        private static byte[] PerformAesGcmEncryption(byte[] arrayToEncrypt, byte[] key, byte[] nonce, byte[] associatedText)
        {
            int tagLength = TAG_LENGTH; // 4
                                        // Array where the encrypted data will be added
                                        // https://security.stackexchange.com/questions/162540/what-will-be-the-size-of-aes-gcm-encrypted-ciphertext
            byte[] arrayToReturn = new byte[arrayToEncrypt.Length + tagLength];
            // The output buffer holds the ciphertext, which is as long as the plaintext, plus the
            // truncated tag.
            GcmBlockCipher cipher = new GcmBlockCipher(new AesEngine());

            // nonce: should be unique within this key for each encryption
            AeadParameters parameters = new AeadParameters(new KeyParameter(key), tagLength * 8, nonce, associatedText);

            // Encryption:
            cipher.Init(true, parameters); // true, encryption; false, decryption
            int lengthOfNewById = cipher.ProcessBytes(arrayToEncrypt, 0, arrayToEncrypt.Length, arrayToReturn, 0);
            // The tag is written at the offset ProcessBytes returned, because GCM may buffer input
            // until DoFinal.
            cipher.DoFinal(arrayToReturn, lengthOfNewById);

            return arrayToReturn;
        }

        internal static byte[] DecryptArray(byte[] arrayToDecrypt, byte[] key, byte[] nonce, byte[] associatedText)
        {
            if (arrayToDecrypt == null)
            {
                throw new ArgumentNullException("arrayToDecrypt", "arrayToDecrypt parameter cannot be null");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key", "key parameter cannot be null");
            }
            if (nonce == null)
            {
                throw new ArgumentNullException("nonce", "nonce parameter cannot be null");
            }
            if (associatedText == null)
            {
                throw new ArgumentNullException("associatedText", "associatedText parameter cannot be null");
            }
            // Check for empty arrays
            if (arrayToDecrypt.Length == 0 || key.Length == 0 || nonce.Length == 0)
            {
                throw new ArgumentException("No parameter can have length 0");
            }
            if (associatedText.Length != 2)
            {
                throw new ArgumentException("associatedText must be 2 bytes length", "associatedText");
            }

            // Only the 2 trailing associated bytes are removed. The tag stays, since GCM
            // decryption expects the ciphertext followed by its tag.
            byte[] paddedKey = GetPaddedEncryptionKey(key);
            // Remove associatedText from the encrypted array as adding it to the license code string!
            byte[] arrayToDecryptWithoutAssociatedText = arrayToDecrypt.Take(arrayToDecrypt.Length - associatedText.Length).ToArray();
            return PerformAesGcmDecryption(arrayToDecryptWithoutAssociatedText, paddedKey, nonce, associatedText);
        }

        private static byte[] PerformAesGcmDecryption(byte[] arrayToDecrypt, byte[] key, byte[] nonce, byte[] associatedText)
        {
            // The result is the input length minus the 4-byte tag. An input shorter than the tag
            // fails when the result array is allocated.
            int tagLength = TAG_LENGTH; // 4
            // Array where the decrypted data will be added
            byte[] arrayToReturn = new byte[arrayToDecrypt.Length - tagLength];
            GcmBlockCipher cipher = new GcmBlockCipher(new AesEngine());

            // nonce: should be unique within this key for each encryption
            AeadParameters parameters = new AeadParameters(new KeyParameter(key), tagLength * 8, nonce, associatedText);

            // Decryption:
            cipher.Init(false, parameters); // true, encryption; false, decryption
            int lengthOfNewById = cipher.ProcessBytes(arrayToDecrypt, 0, arrayToDecrypt.Length, arrayToReturn, 0);
            // DoFinal checks the tag against the key, nonce and associated bytes, and throws if it
            // does not match.
            cipher.DoFinal(arrayToReturn, lengthOfNewById);

            return arrayToReturn;
        }
    }
}
