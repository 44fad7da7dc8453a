namespace Common.Interfaces.Hardware
{
    /// <summary>The product signature of a device: serial and product text.</summary>
    public interface IProductInfo
    {
        /// <summary>Serial of the device; null when no signature is held</summary>
        string Serial { get; }

        /// <summary>True when the signature may be written (supervisor access)</summary>
        bool CanWrite { get; }

        /// <summary>Product text, on several lines in the long format</summary>
        string GetText(bool longFormat);

        /// <summary>
        /// Writes a new signature to the device (supervisor access); a null serial keeps the
        /// present one. False when it could not be written.
        /// </summary>
        bool Write(byte productId, uint options, uint features, string serial, uint license, uint oem, string flags);
    }

    /// <summary>The licence held by a device.</summary>
    public interface IProductLicense
    {
    }

    /// <summary>The power sources of a device and the outputs they feed.</summary>
    public interface IHardwarePower
    {
    }

    /// <summary>A power source of a device.</summary>
    public enum PowerType
    {
    }
}
