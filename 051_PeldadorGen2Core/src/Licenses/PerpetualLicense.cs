namespace Peldador.Gen2.Core.Licenses
{
    /// <summary>
    /// Always active. Its reserved bytes stay zero, so bytes 3..6 of its array are zero.
    /// </summary>
    public class PerpetualLicense<TLicenseId> : License<TLicenseId>
    {
        /// <summary>
        /// Generation constructor for PerpetualLicense.
        /// </summary>
        /// <param name="licenseCategory"></param>
        /// <param name="licenseId"></param>
        public PerpetualLicense(LicenseCategory licenseCategory, TLicenseId licenseId) : base(licenseCategory, licenseId, LicenseType.Perpetual)
        {
            IsActive = true;
        }

        protected override void FillReservedBytes(byte[] reservedBytes)
        {
            // Empty bytes are needed just for length check
        }
    }
}
