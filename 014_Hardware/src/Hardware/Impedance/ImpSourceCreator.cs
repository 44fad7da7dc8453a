/*
 * Exposes one impedance-source kind through IImpSourceCreator, with TimpaniImpSource.TympName as
 * both Id and Name, a fresh TimpaniImpSource built per CreateImpSource call, and license creation
 * handed to that same class.
 */
namespace Hardware.Impedance
{
    public class ImpSourceCreator : Common.Interfaces.Core.Impedance.IImpSourceCreator
    {
        public string Id
        {
            get { return Hardware.Impedance.Timpani.TimpaniImpSource.TympName; }
        }

        public string Name
        {
            get { return Hardware.Impedance.Timpani.TimpaniImpSource.TympName; }
        }

        public Common.Interfaces.Core.Impedance.IImpSource CreateImpSource()
        {
            return new Hardware.Impedance.Timpani.TimpaniImpSource();
        }

    }

    public static class ImpLicenseGenerator
    {
        /// <summary>
        /// Returns whatever TimpaniImpSource.MakeLicense reports for the given key directory and
        /// serial.
        /// </summary>
        public static bool MakeLicense(string Device, string keyDir, string serial)
        {
            return Hardware.Impedance.Timpani.TimpaniImpSource.MakeLicense(keyDir, serial);
        }
    }
}
