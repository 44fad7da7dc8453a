/*
 * Base for license stores bound to one category other than None. Subclasses implement reading,
 * writing, counting down and deleting. They share Decode, which turns a Base32 license code back
 * into the 8-byte plain license array.
 */
using Peldador.Gen2.Core.Exceptions;
using Peldador.Gen2.Core.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Peldador.Gen2.Core.Licenses
{
    internal abstract class LicensesStorage<TLicenseId> : ILicensesStorage<TLicenseId>, IUserLicensesStorage<TLicenseId>, IServiceLicensesStorage<TLicenseId>
    {
        protected readonly LicenseCategory m_licenseCategory;

        public abstract ReadOnlyCollection<License<TLicenseId>> GetStoredLicenses();

        public abstract void WriteLicense(string licenseCode);

        public abstract void WriteLicense(License<TLicenseId> license);

        public abstract void DecrementLicenseCounter(TLicenseId licenseId);

        public abstract void DeleteLicense(TLicenseId licenseId);

        protected LicensesStorage(LicenseCategory licenseCategory)
        {
            if (licenseCategory == LicenseCategory.None)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "License category cannot be {0}", LicenseCategory.None), "licenseCategory");
            }

            m_licenseCategory = licenseCategory;
        }

        /// <summary>
        /// Decodes the selected license code with the device specific encryption key
        /// </summary>
        /// <param name="licenseCode">License code to decode</param>
        /// <param name="encryptionKey">Encryption key used to decode the license code</param>
        /// <returns>Unencrypted license array</returns>
        /// <exception cref="InvalidLicenseCRCException">Decoded license code is not correct</exception>
        protected byte[] Decode(string licenseCode, string encryptionKey)
        {
            byte[] cipherText = Base32.Decode(licenseCode);

            // The code ends with the two associated-data bytes EncryptArray appended, CRC then
            // nonce. So the last byte is the one-byte nonce and the byte before it is the CRC.
            byte[] byNonce = new byte[1] { cipherText[cipherText.Length - 1] };

            byte expectedCRC = cipherText[cipherText.Length - 2];
            byte[] byteSetForAssociatedTextCrcCheck = new byte[2] { expectedCRC, byNonce[0] };

            // DecryptArray drops those two bytes and authenticates the rest with them as
            // associated data. The key is encryptionKey's UTF-8 bytes, zero-padded at the front to
            // 16. A wrong key or an altered code normally makes the GCM tag check throw there.
            byte[] unencryptedArray = AesGcmEncryptor.DecryptArray(cipherText, System.Text.Encoding.UTF8.GetBytes(encryptionKey), byNonce, byteSetForAssociatedTextCrcCheck);

            // The CRC recomputed over bytes 0-6 of the plaintext must equal the CRC carried at the
            // end of the code.
            byte calculatedCRC = CRCCalculator.CalculateCRC(unencryptedArray, unencryptedArray.Length - 1);
            if (calculatedCRC != expectedCRC)
            {
                throw new InvalidLicenseCRCException(string.Format("CRC check failed for license code: {0}. Expected CRC: {1} - calculated CRC: {2}", licenseCode, expectedCRC, calculatedCRC), true);
            }

            return unencryptedArray;
        }
    }
}
