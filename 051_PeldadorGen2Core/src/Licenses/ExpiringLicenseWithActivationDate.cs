/*
 * A license valid between two calendar dates, both stored as day offsets from the reference date
 * in the four reserved bytes.
 */
using System;
using System.Globalization;

namespace Peldador.Gen2.Core.Licenses
{
    public class ExpiringLicenseWithActivationDate<TLicenseId> : ExpiringLicense<TLicenseId>
    {
        /// <summary>
        /// Starting Date the license is active.
        /// </summary>
        public DateTime ActivationDate { get; private set; }

        /// <summary>
        /// Generation constructor for ExpiringLicenseWithActivationDate
        /// </summary>
        /// <param name="licenseCategory"></param>
        /// <param name="licenseId"></param>
        /// <param name="activationDate">Starting Date the license is active.</param>
        /// <param name="expirationDate">Ending Date the license starts to be expired.</param>
        public ExpiringLicenseWithActivationDate(LicenseCategory licenseCategory, TLicenseId licenseId, DateTime activationDate, DateTime expirationDate) : base(licenseCategory, licenseId, LicenseType.ExpiringWithActivationDate, expirationDate)
        {
            // Only the date parts are compared, so activation and expiration on the same day is
            // allowed.
            if (activationDate.Date > expirationDate.Date)
            {
                throw new ArgumentException("The activation date (" + activationDate.ToString("yyyy.MM.dd", CultureInfo.InvariantCulture) + ") cannot be later than the expiration date (" + expirationDate.ToString("yyyy.MM.dd", CultureInfo.InvariantCulture) + ")");
            }

            ActivationDate = activationDate;

            // IsActive is fixed at construction, including when a decoded license is rebuilt. It
            // compares UTC dates, with both ends inclusive.
            DateTime now = DateTime.UtcNow.Date;

            if (now >= ActivationDate.Date && now <= ExpirationDate.Date)
            {
                IsActive = true;
            }
            else
            {
                IsActive = false;
            }
        }

        protected override void FillReservedBytes(byte[] reservedBytes)
        {
            // Each date becomes whole days since REFERENCE_DATE cast to UInt16, in BitConverter
            // byte order. Example: 2000-01-11 gives 10 in bytes 0-1. Only offsets 0..65535 read
            // back as the same date.
            BitConverter.GetBytes((UInt16)(ActivationDate - LicenseConstants.REFERENCE_DATE).TotalDays).CopyTo(reservedBytes, 0);
            BitConverter.GetBytes((UInt16)(ExpirationDate - LicenseConstants.REFERENCE_DATE).TotalDays).CopyTo(reservedBytes, 2);
        }
    }
}
