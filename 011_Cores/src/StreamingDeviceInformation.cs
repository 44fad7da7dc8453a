/*
 * Exposes a native audio device record, held by raw pointer, through IStreamingDeviceInfo, reading
 * the name, id and GUID at byte offsets 0, 8 and 16 on every property read.
 */
using System;
using Common.Interfaces.Core.Aud;

internal class StreamingDeviceInformation : IStreamingDeviceInfo
{
    private unsafe CPixAudioDevice* m_pixAudioDevice;

    public unsafe StreamingDeviceInformation(CPixAudioDevice* device)
    {
        // Only the pointer is stored, so the native record must outlive this object.
        m_pixAudioDevice = device;
    }

    public unsafe virtual string DeviceName
    {
        get
        {
            var str = new string(Module1.ld((ATL.m*)m_pixAudioDevice));
            // Keeps this object reachable until the native read has finished.
            GC.KeepAlive(this);

            return str;
        }
    }

    public unsafe virtual string DeviceId
    {
        get
        {
            var ptr = (byte*)m_pixAudioDevice + 8;

            var str = new string(Module1.ld((ATL.m*)ptr));
            GC.KeepAlive(this);

            return str;
        }
    }

    public unsafe virtual Guid DeviceGuid
    {
        get
        {
            var guid = (byte*)m_pixAudioDevice + 16;
            // Rebuilds the 16 GUID bytes as one int, two shorts, then eight single bytes.
            var deviceGuid =
                new Guid(
                    *(int*)guid,
                    (short)*(ushort*)(guid + 4),
                    (short)*(ushort*)(guid + 6),
                    guid[8],
                    guid[9],
                    guid[10],
                    guid[11],
                    guid[12],
                    guid[13],
                    guid[14],
                    guid[15]);

            return deviceGuid;
        }
    }
}
