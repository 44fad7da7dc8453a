using System;

namespace Peldador.Gen2.Core.Licenses
{
    /// <summary>
    /// The counter fills all 4 reserved bytes in BitConverter's byte order, which the reader uses
    /// as well.
    /// </summary>
    public class CounterLicense<TLicenseId> : License<TLicenseId>
    {
        /// <summary>
        /// Number of times an action can be performed.
        /// </summary>
        public UInt32 Counter { get; private set; }

        /// <summary>
        /// Generation Constructor for CounterLicense.
        /// </summary>
        /// <param name="licenseCategory"></param>
        /// <param name="licenseId"></param>
        /// <param name="counter">Number of times an action can be performed.</param>
        public CounterLicense(LicenseCategory licenseCategory, TLicenseId licenseId, UInt32 counter) : base(licenseCategory, licenseId, LicenseType.WithCounter)
        {
            Counter = counter;

            // A zero counter yields an inactive license. This also applies when the license is
            // read back from a code.
            if (Counter > 0)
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
            BitConverter.GetBytes(Counter).CopyTo(reservedBytes, 0);
        }
    }
}
