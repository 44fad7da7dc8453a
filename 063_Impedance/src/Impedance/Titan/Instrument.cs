/*
 * Instrument description: TitanImpSource selects by Name, passes Index to API calls and licenses
 * by SerialNumber.
 */
namespace Impedance.Titan
{    
    public class Instrument
    {
        public int Index { get; set; }

        public string Name { get; set; }

        public string Manufacturer { get; set; }

        public long SerialNumber { get; set; }

        public byte[] PngImage { get; set; }

        public bool IsConnected { get; set; }

        public bool IsNotifyOnSaveSessionSupported { get; set; }
    }
}
