/*
 * Creates a device license by passing the key directory and serial to MT10v2ImpSource.MakeLicense.
 */
using Hardware.Impedance.MT10v2;

namespace Hardware.Impedance
{
    public static class ImpLicenseGenerator
    {
        public static bool MakeLicense(string tympId, string keyDir, string serial)
        {
            return MT10v2ImpSource.MakeLicense(keyDir, serial);
        }
    }
}
