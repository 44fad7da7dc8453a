/*
 * Defines the common license record and its fixed 8-byte plain form, used before encryption and
 * after decryption. GetUnencryptedArrayFromLicense writes category, id and type into bytes 0-2 and
 * lets the subclass fill bytes 3-6 through FillReservedBytes. It ends with a CRC of bytes 0-6 in
 * byte 7. GetLicenseFromUnencryptedArray checks that CRC and the enum values, then rebuilds the
 * matching subclass, whose constructor recomputes IsActive.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Peldador.Gen2.Core.Licenses
{
    public abstract class License<TLicenseId>
    {
        // 4 Bytes available are reserved for license specific info
        private const int RESERVED_BYTES_NUMBER = 4;

        /// <summary>
        /// License Category.
        /// </summary>
        public LicenseCategory LicenseCategory { get; private set; }

        /// <summary>
        /// License ID.
        /// </summary>
        public TLicenseId LicenseId { get; private set; }

        /// <summary>
        /// License Type.
        /// </summary>
        public LicenseType LicenseType { get; private set; }

        /// <summary>
        /// Indicates whether it is active now. It is set internally, applications have to perform any additional checks.
        /// </summary>
        public bool IsActive { get; protected set; }

        /// <summary>
        /// Fills-in first four reserved bytes of a license with class specific infos.
        /// </summary>
        /// <param name="reservedBytes">An array of at least four bytes length used for specific fields.</param>
        protected abstract void FillReservedBytes(byte[] reservedBytes);

        /// <summary>
        /// Category and type are checked against None here, so every subclass and every decoded
        /// license goes through the same rejection.
        /// </summary>
        protected License(LicenseCategory licenseCategory, TLicenseId licenseId, LicenseType licenseType)
        {
            if (licenseCategory == LicenseCategory.None)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "License category cannot be {0}", LicenseCategory.None), "licenseCategory");
            }
            if (licenseType == LicenseType.None)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "License type cannot be {0}", LicenseType.None), "licenseType");
            }

            this.LicenseCategory = licenseCategory;
            LicenseId = licenseId;
            this.LicenseType = licenseType;
        }

        /// <summary>
        /// Builds up the array which contains all license information (unencrypted).
        /// </summary>
        /// <returns>An array that represents the unencrypted license info - the first one has always index 0.</returns>
        internal byte[] GetUnencryptedArrayFromLicense()
        {
            // Layout: [0] category, [1] id, [2] type, [3..6] reserved, [7] CRC. Example: a counter
            // license with Counter 5 fills bytes 3-6 with 05 00 00 00 on a little-endian machine.
            byte[] licenseArray = new byte[LicenseConstants.LICENSE_SIZE]; // LicenseSize: 8

            // Convert.ToByte throws OverflowException for values above 255, so categories, ids and
            // types must fit in one byte.
            licenseArray[0] = Convert.ToByte(LicenseCategory, CultureInfo.InvariantCulture);
            // The id is unboxed to int, so TLicenseId must be int or an enum whose underlying type
            // is int. ChangeType to its own type leaves the value unchanged.
            licenseArray[1] = Convert.ToByte((int)Convert.ChangeType(LicenseId, LicenseId.GetType(), CultureInfo.InvariantCulture));
            // Only the four known types reach FillReservedBytes; any other type throws before an
            // array is returned.
            switch (LicenseType)
            {
                case LicenseType.Perpetual:
                case LicenseType.ExpiringWithActivationDate:
                case LicenseType.ExpiringWithGracePeriod:
                case LicenseType.WithCounter:
                    // 4 Bytes available are reserved for license specific info
                    byte[] licenseTypeSpecificBytes = new byte[RESERVED_BYTES_NUMBER];
                    FillReservedBytes(licenseTypeSpecificBytes);
                    licenseTypeSpecificBytes.CopyTo(licenseArray, 3);
                    break;
                default:
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid license type: {0}", LicenseType));
            }
            licenseArray[2] = Convert.ToByte(LicenseType, CultureInfo.InvariantCulture);
            // The CRC is computed last because it covers bytes 0-6, including the type byte
            // written just above.
            licenseArray[7] = CRCCalculator.CalculateCRC(licenseArray, LicenseConstants.LICENSE_SIZE - 1);

            return licenseArray;
        }

        internal static License<TLicenseId> GetLicenseFromUnencryptedArray(byte[] licenseArray)
        {
            if (licenseArray == null)
            {
                throw new ArgumentNullException("licenseArray", "LicenseArray cannot be null");
            }
            if (licenseArray.Length != LicenseConstants.LICENSE_SIZE)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "License array length: {0} bytes - expected: {1} bytes", licenseArray.Length, LicenseConstants.LICENSE_SIZE), "licenseArray");
            }

            // The CRC is checked before any byte is interpreted, so a corrupted array fails here
            // rather than building a wrong license.
            byte calculatedCRC = CRCCalculator.CalculateCRC(licenseArray, LicenseConstants.LICENSE_SIZE - 1);
            if (calculatedCRC != licenseArray[LicenseConstants.LICENSE_SIZE - 1])
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "CRC mismatch! Expected: {0} - calculated: {1}", licenseArray[LicenseConstants.LICENSE_SIZE - 1], calculatedCRC));
            }

            // Enum.IsDefined rejects byte values with no named LicenseCategory member, which the
            // cast alone would accept.
            LicenseCategory category = (LicenseCategory)licenseArray[0];
            if (!Enum.IsDefined(typeof(LicenseCategory), category))
            {
                throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, "Unknown license category: {0}", (LicenseCategory)licenseArray[0]));
            }

            // Parse the generic enum T
            TLicenseId licenseId = (TLicenseId)Enum.Parse(typeof(TLicenseId), licenseArray[1].ToString(CultureInfo.InvariantCulture), true);

            LicenseType type = (LicenseType)licenseArray[2];
            if (!Enum.IsDefined(typeof(LicenseType), type))
            {
                throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, "Unknown license type: {0}", type));
            }

            License<TLicenseId> license = null;
            switch (type)
            {
                case LicenseType.Perpetual:
                    license = new PerpetualLicense<TLicenseId>(category, licenseId);
                    break;
                case LicenseType.ExpiringWithActivationDate:
                    // Bytes 3-4 and 5-6 mirror
                    // ExpiringLicenseWithActivationDate.FillReservedBytes. The constructor throws
                    // if activation decodes later than expiration, and it sets IsActive against
                    // today's UTC date.
                    DateTime activationDate = LicenseConstants.REFERENCE_DATE.AddDays(BitConverter.ToUInt16(licenseArray.ToList().GetRange(3, 2).ToArray(), 0));
                    DateTime expirationDateWithActivation = LicenseConstants.REFERENCE_DATE.AddDays(BitConverter.ToUInt16(licenseArray.ToList().GetRange(5, 2).ToArray(), 0));
                    license = new ExpiringLicenseWithActivationDate<TLicenseId>(category, licenseId, activationDate, expirationDateWithActivation);
                    break;
                case LicenseType.ExpiringWithGracePeriod:
                    DateTime expirationDateWithGracePeriod = LicenseConstants.REFERENCE_DATE.AddDays(BitConverter.ToUInt16(licenseArray.ToList().GetRange(3, 2).ToArray(), 0));
                    // Here bytes 3-4 hold the expiration offset and bytes 5-6 the raw grace period
                    // in days, as ExpiringLicenseWithGracePeriod writes them.
                    ushort gracePeriod = BitConverter.ToUInt16(licenseArray.ToList().GetRange(5, 2).ToArray(), 0);
                    license = new ExpiringLicenseWithGracePeriod<TLicenseId>(category, licenseId, expirationDateWithGracePeriod, gracePeriod);
                    break;
                case LicenseType.WithCounter:
                    // All four reserved bytes form the counter; a counter of 0 yields an inactive
                    // license.
                    uint counter = BitConverter.ToUInt32(licenseArray.ToList().GetRange(3, 4).ToArray(), 0);
                    license = new CounterLicense<TLicenseId>(category, licenseId, counter);
                    break;
                default:
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unhandled license type: {0}", type));
            }

            return license;
        }
    }
}
