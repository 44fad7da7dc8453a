namespace Hardware.Impedance
{
    using Hardware.Impedance.EasyTymp;

    /// <summary>
    /// Class ImpLicenseGenerator.
    /// </summary>
    public static class ImpLicenseGenerator
    {
        /// <summary>
        /// Makes the license.
        /// </summary>
        /// <param name="serial">The serial.</param>
        public static void MakeLicense(string i, string keyDir, string serial)
        {
            EasyTympImpSource.MakeLicense(keyDir, serial);
        }
    }
}
