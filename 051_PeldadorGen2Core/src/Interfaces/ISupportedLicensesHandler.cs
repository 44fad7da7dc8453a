/*
 * Returns the Ep and Aud license ids supported for a given device model code and firmware version,
 * as read-only collections that callers cannot modify through the returned reference.
 */
using Peldador.Gen2.Core.Licenses;
using System.Collections.ObjectModel;

namespace Peldador.Gen2.Core.Interfaces
{
    internal interface ISupportedLicensesHandler
    {
        ReadOnlyCollection<EpLicenseId> GetSupportedEpLicenses(DeviceModelCode deviceModel, SoftwareVersion fwVersion);

        ReadOnlyCollection<AudLicenseId> GetSupportedAudLicenses(DeviceModelCode deviceModel, SoftwareVersion fwVersion);
    }
}
