namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// Bootloader version as the device reports it: "major.minor".
    /// </summary>
    public class BootloaderVersion {
        public string Major { get; private set; }

        public string Minor { get; private set; }

        public BootloaderVersion(string major, string minor) {
            Major = major;
            Minor = minor;
        }
    }
}
