using System;

namespace Peldador.Gen2.Core.Licenses
{
    public class ExpiringLicenseWithGracePeriod<TLicenseId> : ExpiringLicense<TLicenseId>
    {
        /// <summary>
        /// Additional available days after license expiration date. 
        /// </summary>
        public UInt16 GracePeriod { get; private set; }

        /// <summary>
        /// Generation Constructor for ExpiringLicenseWithGracePeriod.
        /// </summary>
        /// <param name="licenseCategory"></param>
        /// <param name="licenseId"></param>
        /// <param name="expirationDate">Ending Date the license starts to be expired.</param>
        /// <param name="gracePeriod">Additional available days after license expiration date.</param>
        public ExpiringLicenseWithGracePeriod(LicenseCategory licenseCategory, TLicenseId licenseId, DateTime expirationDate, UInt16 gracePeriod) : base(licenseCategory, licenseId, LicenseType.ExpiringWithGracePeriod, expirationDate)
        {
            GracePeriod = gracePeriod;

            // UTC, as in ExpiringLicenseWithActivationDate.
            DateTime now = DateTime.UtcNow;

            // Licence is valid in case "now.Date <= ExpirationDate.Date + gracePeriod.Days"
            if (now.Date <= ExpirationDate.Date.AddDays(GracePeriod).Date)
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
            // Expiration days go in bytes 0-1 and grace days in bytes 2-3, matching the reads in
            // GetLicenseFromUnencryptedArray.
            BitConverter.GetBytes((UInt16)(ExpirationDate - LicenseConstants.REFERENCE_DATE).TotalDays).CopyTo(reservedBytes, 0);
            BitConverter.GetBytes(GracePeriod).CopyTo(reservedBytes, 2);
        }
    }
}
