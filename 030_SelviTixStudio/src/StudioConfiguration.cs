/*
 * Builds the studio's Configuration from an OEM module: the one named in the machine registry if
 * present, otherwise the default module, and then pins the release channel.
 */
using Microsoft.Win32;
using ConfigurationNS;

namespace SelviTix.Studio
{
    public static class StudioConfiguration
    {
        #region Public Methods

        /// <summary>
        /// Creates a Configuration object
        /// </summary>
        /// <returns>Configuration object or null if not found</returns>
        public static Configuration CreateConfiguration()
        {
            string configKey = @"SOFTWARE\SelviTix\Studio";
            using RegistryKey key = Registry.LocalMachine.OpenSubKey(configKey, false);
            // A missing key or value gives an empty or null name, which skips straight to the
            // default module.
            string oemConfigDLL = key?.GetValue("OemModule", string.Empty) as string;
            Configuration config = null;
            if (!string.IsNullOrEmpty(oemConfigDLL))
            {
                config = OemConfiguration.CreateConfiguration(oemConfigDLL, c_className, c_programKey, null);
            }

            // The default module is also used when the registry-named module yields no
            // configuration.
            if (config == null)
            {
                config = OemConfiguration.CreateConfiguration(c_moduleName, c_className, c_programKey, null);
            }

            // The release channel is always forced to Release, whatever the module set.
            config.ReleaseChannel = Common.Interfaces.Enums.ReleaseChannel.Release;
            return config;
        }

        #endregion // Public Methods

        #region Private Member Variables

        private const string c_moduleName = "OemStudioModule.dll";
        private const string c_className = "OemStudioModule.OemModule";
        private const string c_programKey = "Studio";

        #endregion // Private Member Variables
    }
}
