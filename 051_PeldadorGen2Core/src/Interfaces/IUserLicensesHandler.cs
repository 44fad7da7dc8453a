/*
 * Extends user license storage with a read-only list of the license ids this handler supports.
 */
using System.Collections.ObjectModel;
using Peldador.Gen2.Core.Licenses;

namespace Peldador.Gen2.Core.Interfaces
{
    public interface IUserLicensesHandler<TLicenseId> : IUserLicensesStorage<TLicenseId>
    {
        ReadOnlyCollection<TLicenseId> SupportedLicenses { get; }
    }
}
