using System;
using System.Security.Cryptography;
using System.Text;

namespace Peldador.Gen2.Core.Licenses
{
    /// <summary>
    /// Produces a Base32 code of the AES-GCM encrypted license, keyed by the device serial number.
    /// </summary>
    public class LicenseCodeGenerator
    {
        public LicenseCodeGenerator()
        {
            // No need for initialization
        }

        /// <summary>
        /// Generats license code for device with a unique serial number.
        /// </summary>
        /// <typeparam name="TLicenseId">Generic Enum for the ID of the license.</typeparam>
        /// <param name="license">License for the product (generic).</param>
        /// <param name="deviceSerialNumber">Serial number of the device (it is used as a key to encrypt the license string).</param>
        /// <returns>Base32 string licenese code.</returns>
        /// <exception cref="ArgumentNullException">license parameter cannot be nuull</exception>
        /// <exception cref="ArgumentException">deviceSerialNumber parameter cannot be null or empty</exception>
        public string GenerateLicenseCode<TLicenseId>(License<TLicenseId> license, string deviceSerialNumber)
        {
            if (license == null)
            {
                throw new ArgumentNullException("license", "License cannot be null");
            }
            // A serial number longer than 16 UTF-8 bytes makes EncryptArray throw.
            if (string.IsNullOrEmpty(deviceSerialNumber))
            {
                throw new ArgumentException("Device serial number cannot be null or empty", "deviceSerialNumber");
            }

            // Each byte array corresponds to one license.
            byte[] licenseUnencryptedArray = license.GetUnencryptedArrayFromLicense(); // LicenseSize: 8

            byte[] byNonce;
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                // The nonce is also carried in clear as the last encoded byte, so the reader can
                // rebuild it from the code alone.
                byNonce = new byte[1];
                rng.GetBytes(byNonce);
            }

            byte currentCRC = licenseUnencryptedArray[licenseUnencryptedArray.Length - 1];
            // The {CRC, nonce} order puts the CRC second to last and the nonce last in the code.
            // LicensesStorage.Decode reads them in that order.
            byte[] byteSetForAssociatedTextCrcCheck = new byte[2] { currentCRC, byNonce[0] };

            // 8 + 4 + 2 = 14 bytes give 23 Base32 characters.
            return Base32.Encode(AesGcmEncryptor.EncryptArray(licenseUnencryptedArray, Encoding.UTF8.GetBytes(deviceSerialNumber), byNonce, byteSetForAssociatedTextCrcCheck));
        }
    }
}
