/*
 * Reads stored licenses as full objects, writes a new license from a license code string, and
 * decrements a counter for a given license id.
 */
using System.Collections.ObjectModel;
using Peldador.Gen2.Core.Licenses;

namespace Peldador.Gen2.Core.Interfaces
{
    public interface IUserLicensesStorage<TLicenseId>
    {
        ReadOnlyCollection<License<TLicenseId>> GetStoredLicenses();
        void WriteLicense(string licenseCode);
        void DecrementLicenseCounter(TLicenseId licenseId);
    }
}
