/*
 * Base for licenses that end on a date: it stores the expiration date given at construction and
 * leaves the reserved-byte layout and the IsActive rule to each subclass.
 */
using System;

namespace Peldador.Gen2.Core.Licenses
{
    public abstract class ExpiringLicense<TLicenseId> : License<TLicenseId>
    {
        /// <summary>
        /// Ending Date the license starts to be expired.
        /// </summary>
        public DateTime ExpirationDate { get; private set; }

        protected abstract override void FillReservedBytes(byte[] reservedBytes);

        protected ExpiringLicense(LicenseCategory licenseCategory, TLicenseId licenseId, LicenseType licenseType, DateTime expirationDate) : base(licenseCategory, licenseId, licenseType)
        {
            ExpirationDate = expirationDate;
        }
    }
}
