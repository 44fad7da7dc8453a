/*
 * Holds one cached calibration blob with its device identity and checksum.
 */
using System;

internal class CalCache
{
    public string Device;
    public string Serial;
    public DateTime Time;
    public uint USize;
    public uint Crc32;
    public byte[] Data;
}
