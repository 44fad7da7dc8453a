/*
 * Exposes the settings manager to this assembly, resolved from the service provider on every read.
 */
using Common.Config.TestSettings.Aud;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Services;

namespace Cores.Compliance
{
    public static class BaseComplianceProcessing
    {
        internal static ISettingsManager SettingsManager => SeldavexServiceProvider.Resolve<ISettingsManager>();

     
    }
}
