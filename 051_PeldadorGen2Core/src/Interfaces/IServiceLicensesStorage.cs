/*
 * Writes a full license object and deletes a license by its id, generic over the license id type.
 */
using Peldador.Gen2.Core.Licenses;

namespace Peldador.Gen2.Core.Interfaces
{
    public interface IServiceLicensesStorage<TLicenseId>
    {
        void WriteLicense(License<TLicenseId> license);
        void DeleteLicense(TLicenseId licenseId);
    }
}
