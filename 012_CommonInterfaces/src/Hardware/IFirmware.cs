/*
 * Exposes the current firmware version and an update that takes the image bytes, its version and a
 * progress sink.
 */
using System;

namespace Common.Interfaces.Hardware
{
    public interface IFirmware
    {
        Version Version { get; }
        void Update(byte[] firmware, Version version, IProgress progress);
    }
}
