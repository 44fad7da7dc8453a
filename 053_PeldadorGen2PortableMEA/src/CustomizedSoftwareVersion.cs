namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// Firmware version as the device reports it: "major.minor,date,customization[,tag]". The
    /// customization number tells which docking stations the firmware works with.
    /// </summary>
    public class CustomizedSoftwareVersion {
        public string Major { get; private set; }

        public string Minor { get; private set; }

        public int Customization { get; private set; }

        public string Date { get; private set; }

        public string Tag { get; private set; }

        public CustomizedSoftwareVersion(string major, string minor, int customization, string date, string tag) {
            Major = major;
            Minor = minor;
            Customization = customization;
            Date = date;
            Tag = tag;
        }
    }
}
