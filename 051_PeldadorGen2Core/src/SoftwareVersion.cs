namespace Peldador.Gen2.Core
{
    /// <summary>
    /// Firmware or bootloader version as reported by the device.
    /// </summary>
    public class SoftwareVersion
    {
        public int Major { get; private set; }

        public int Minor { get; private set; }

        public int Patch { get; private set; }

        public string Tag { get; private set; }

        public SoftwareVersion(int major, int minor, int patch, string tag)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            Tag = tag;
        }
    }
}
