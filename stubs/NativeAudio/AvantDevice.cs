// Stand-in for the native Avant HID device layer that the hardware parts reach through pointers:
// the device session (CModeSwitch) with the product signature, EEPROM, product-data memory and command
// registers of the device, the EEPROM helpers (Toolset), the native product-data blocks and the Bluetooth I/O
// objects (CBtIo). No device is connected unless a test plugs one in (CModeSwitch.Plug); until then
// a session exists but every read and write through it fails, and the layer lists no device.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>The session with one Avant device, addressed by its device id.</summary>
public unsafe struct CModeSwitch
{
    /// <summary>What a connected device holds.</summary>
    public sealed class Device
    {
        public Device(int epromSize)
        {
            Eprom = new byte[epromSize];
        }

        public readonly byte[] Signature = new byte[CProductSignature.Size];
        public readonly byte[] Eprom;
        /// <summary>The product-data memory (REM probe data and the like), apart from the EEPROM</summary>
        public readonly byte[] ProductData = new byte[1024];
        public readonly Dictionary<byte, byte[]> Registers = new Dictionary<byte, byte[]>();
        public readonly Dictionary<int, BtModule> BtModules = new Dictionary<int, BtModule>();
        public bool ProductionMode;
        /// <summary>Model the device layer reports the device as (e.g. "AWRC", "ONE")</summary>
        public string Model;
        /// <summary>What the device's microphones pick up; null: nothing (silence)</summary>
        public MicrophoneFeed Microphones;
    }

    /// <summary>
    /// Samples [Pa] that a microphone of the device picks up next: side 0 left, 1 right; input 0 the
    /// reference, 1 the probe microphone.
    /// </summary>
    public delegate double[] MicrophoneFeed(int side, int input, int sampleRate, int count);

    /// <summary>The device plugged in under the id; null when none is</summary>
    public static Device Find(string deviceId)
    {
        lock (s_devices)
            return deviceId != null && s_devices.TryGetValue(deviceId, out Device device) ? device : null;
    }

    /// <summary>A Bluetooth module of the device: status word and data pages by (sector, page).</summary>
    public sealed class BtModule
    {
        public ushort Status;
        public bool Pairing;
        public readonly Dictionary<(int sector, int page), byte[]> Pages = new Dictionary<(int, int), byte[]>();
    }

    private static readonly Dictionary<string, Device> s_devices = new Dictionary<string, Device>(StringComparer.OrdinalIgnoreCase);

    public uint m_EPROMSize;
    public int m_btCount;
    public IntPtr m_onChange;
    public IntPtr m_onError;
    private IntPtr m_deviceId;

    public static void Plug(string deviceId, Device device)
    {
        lock (s_devices)
            s_devices[deviceId] = device;
    }

    public static void Unplug(string deviceId)
    {
        lock (s_devices)
            s_devices.Remove(deviceId);
    }

    /// <summary>The connected devices: id and model of each</summary>
    public static List<KeyValuePair<string, string>> EnumerateDevices()
    {
        lock (s_devices)
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (var device in s_devices)
                list.Add(new KeyValuePair<string, string>(device.Key, device.Value.Model));
            return list;
        }
    }

    /// <summary>Creates the session; the device need not be connected. Null only without an id.</summary>
    public static CModeSwitch* Create(string deviceId, IntPtr onChange, IntPtr onError)
    {
        if (deviceId == null)
            return null;
        CModeSwitch* modeSwitch = (CModeSwitch*)NativeHeap.New(sizeof(CModeSwitch));
        modeSwitch->m_deviceId = GCHandle.ToIntPtr(GCHandle.Alloc(deviceId));
        modeSwitch->m_onChange = onChange;
        modeSwitch->m_onError = onError;
        Device device = modeSwitch->Connected;
        modeSwitch->m_EPROMSize = device != null ? (uint)device.Eprom.Length : 0u;
        return modeSwitch;
    }

    public static void Destroy(CModeSwitch* modeSwitch)
    {
        if (modeSwitch == null)
            return;
        GCHandle.FromIntPtr(modeSwitch->m_deviceId).Free();
        NativeHeap.Delete(modeSwitch, sizeof(CModeSwitch));
    }

    public string DeviceId => (string)GCHandle.FromIntPtr(m_deviceId).Target;

    /// <summary>The device plugged in under the id of this session; null when none is</summary>
    public Device Connected => Find(DeviceId);

    public bool ReadSignature(CProductSignature* signature)
    {
        Device device = Connected;
        if (device == null)
            return false;
        Marshal.Copy(device.Signature, 0, (IntPtr)signature, CProductSignature.Size);
        return true;
    }

    /// <summary>Reads the product-data memory from the address; false when no device is connected or it ends before</summary>
    public bool ReadProductData(void* data, int size, int address)
    {
        Device device = Connected;
        if (device == null || size < 0 || address < 0 || address + size > device.ProductData.Length)
            return false;
        Marshal.Copy(device.ProductData, address, (IntPtr)data, size);
        return true;
    }

    /// <summary>Writes the product-data memory from the address; false when no device is connected or it ends before</summary>
    public bool WriteProductData(void* data, int size, int address)
    {
        Device device = Connected;
        if (device == null || size < 0 || address < 0 || address + size > device.ProductData.Length)
            return false;
        Marshal.Copy((IntPtr)data, device.ProductData, address, size);
        return true;
    }

    /// <summary>Production mode allows one write of the signature.</summary>
    public bool EnterProdMode(CProductSignature* signature)
    {
        Device device = Connected;
        if (device == null)
            return false;
        device.ProductionMode = true;
        return true;
    }

    public bool WriteSignature(CProductSignature* signature)
    {
        Device device = Connected;
        if (device == null || !device.ProductionMode)
            return false;
        Marshal.Copy((IntPtr)signature, device.Signature, 0, CProductSignature.Size);
        device.ProductionMode = false;
        return true;
    }

    /// <summary>Reads the register of a command; false when the device has no such register</summary>
    public bool ReadCommand(byte command, void* data, int size)
    {
        Device device = Connected;
        if (device == null || !device.Registers.TryGetValue(command, out byte[] value) || value.Length < size)
            return false;
        Marshal.Copy(value, 0, (IntPtr)data, size);
        return true;
    }

    public bool WriteCommand(byte command, void* data, int size)
    {
        Device device = Connected;
        if (device == null)
            return false;
        byte[] value = new byte[size];
        Marshal.Copy((IntPtr)data, value, 0, size);
        device.Registers[command] = value;
        return true;
    }
}

/// <summary>EEPROM access and checksums of the device layer.</summary>
public static unsafe class Toolset
{
    public static bool ReadDeviceArray(CModeSwitch* modeSwitch, void* data, int size, int address)
    {
        CModeSwitch.Device device = modeSwitch != null ? modeSwitch->Connected : null;
        if (device == null || size < 0 || address < 0 || address + size > device.Eprom.Length)
            return false;
        Marshal.Copy(device.Eprom, address, (IntPtr)data, size);
        return true;
    }

    public static bool WriteDeviceArray(CModeSwitch* modeSwitch, void* data, int size, int address)
    {
        CModeSwitch.Device device = modeSwitch != null ? modeSwitch->Connected : null;
        if (device == null || size < 0 || address < 0 || address + size > device.Eprom.Length)
            return false;
        Marshal.Copy((IntPtr)data, device.Eprom, address, size);
        return true;
    }

    /// <summary>CRC-32 (IEEE 802.3) of the bytes, continuing from crc (0 to start)</summary>
    public static uint CalcCRC32(void* data, int size, uint crc)
    {
        byte* bytes = (byte*)data;
        crc = ~crc;
        for (int i = 0; i < size; i++)
        {
            crc ^= bytes[i];
            for (int bit = 0; bit < 8; bit++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        }
        return ~crc;
    }
}

/// <summary>Frees memory of the device layer.</summary>
public static unsafe class CMemory
{
    public static void free(void* memory, int size)
    {
        NativeHeap.Delete(memory, size);
    }
}

/// <summary>The product signature of a device (136 bytes): product, features, licence and serial.</summary>
[StructLayout(LayoutKind.Explicit, Size = Size)]
public unsafe struct CProductSignature
{
    public const int Size = 136;
    public const int SerialLength = 32;

    [FieldOffset(0)] public uint ProductCode;
    [FieldOffset(4)] public uint Features;
    [FieldOffset(8)] public uint Options;
    [FieldOffset(12)] public uint OEM;
    [FieldOffset(16)] public uint Licensing;
    [FieldOffset(20)] public uint m_crc;
    [FieldOffset(24)] public ushort m_version;
    /// <summary>Serial, 8-bit characters, zero-terminated</summary>
    [FieldOffset(26)] public fixed sbyte m_serial[SerialLength];

    public static CProductSignature* Create()
    {
        return (CProductSignature*)NativeHeap.New(Size);
    }
}

/// <summary>Header of a block of product data in the EEPROM (72 bytes).</summary>
[StructLayout(LayoutKind.Explicit, Size = 72)]
public unsafe struct CProductDataHeaderEx
{
    [FieldOffset(0)] public uint m_id;
    [FieldOffset(4)] public ushort m_version;
    [FieldOffset(6)] public ushort m_headerSize;
    [FieldOffset(8)] public uint m_size;
    [FieldOffset(12)] public uint m_crc;
    [FieldOffset(16)] public fixed byte m_reserved[56];
}

/// <summary>Header of a block of calibration data in the EEPROM; the data follows it.</summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct CalibrationData
{
    /// <summary>Bytes stored after the header</summary>
    [FieldOffset(0)] public uint m_size;
    /// <summary>CRC-32 of the stored bytes</summary>
    [FieldOffset(4)] public uint m_crc;
    /// <summary>Bytes of the data once unpacked</summary>
    [FieldOffset(8)] public uint m_usize;
    [FieldOffset(12)] public uint m_reserved;
    [FieldOffset(16)] public ushort m_dataId;
    [FieldOffset(18)] public ushort m_reserved2;
}

/// <summary>Product data of a legacy audiometer: 12-byte header, then m_size bytes of data.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct CAudProductData
{
    public const int HeaderSize = 12;

    public int m_size;
    /// <summary>CRC-32 of the m_size bytes of data</summary>
    public uint m_crc;
    public int m_version;
    public byte m_data;

    public static CAudProductData* Create(int size)
    {
        CAudProductData* data = (CAudProductData*)NativeHeap.New(HeaderSize + Math.Max(size, 1));
        data->m_size = size;
        return data;
    }

    public static void Destroy(CAudProductData* data)
    {
        NativeHeap.Delete(data, 0);
    }
}

/// <summary>Bluetooth product data: 12-byte header, then 18-byte slots of the last connected serials.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct CBtProductData
{
    public const int SerialSlotSize = 18;

    public int m_size;
    /// <summary>CRC-32 of the m_size bytes from m_connectedSerial</summary>
    public uint m_crc;
    public int m_version;
    public byte m_connectedSerial;

    public static CBtProductData* Create(int btCount)
    {
        int size = btCount * SerialSlotSize;
        CBtProductData* data = (CBtProductData*)NativeHeap.New(12 + Math.Max(size, 1));
        data->m_size = size;
        return data;
    }

    public static void Destroy(CBtProductData* data)
    {
        NativeHeap.Delete(data, 0);
    }
}

/// <summary>A request of a Bluetooth I/O: one page of a sector, read or written.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct CBtRequest
{
    public int sector;
    public int page;
    public int write;
}

/// <summary>One page of Bluetooth data.</summary>
public unsafe struct aj
{
    public const int Size = 32;
    public fixed byte data[Size];
}

/// <summary>
/// The I/O with one Bluetooth module of a device: status word and page requests. The stand-in
/// answers each request at once through the data-ready callback (response 0 = done, 1 = failed).
/// </summary>
public unsafe struct CBtIo
{
    public CModeSwitch* m_modeSwitch;
    public int m_btIndex;
    public byte m_statusAddress;
    public byte m_address;
    public IntPtr m_onDataReady;
    public void* m_userData;
    /// <summary>The page of the last answer</summary>
    public aj m_page;

    public static CBtIo* Create(CModeSwitch* modeSwitch, int btIndex, byte statusAddress, byte address, IntPtr onDataReady, void* userData)
    {
        CBtIo* io = (CBtIo*)NativeHeap.New(sizeof(CBtIo));
        io->m_modeSwitch = modeSwitch;
        io->m_btIndex = btIndex;
        io->m_statusAddress = statusAddress;
        io->m_address = address;
        io->m_onDataReady = onDataReady;
        io->m_userData = userData;
        return io;
    }

    public static void Destroy(CBtIo* io)
    {
        NativeHeap.Delete(io, sizeof(CBtIo));
    }

    private CModeSwitch.BtModule Module
    {
        get
        {
            CModeSwitch.Device device = m_modeSwitch != null ? m_modeSwitch->Connected : null;
            return device != null && device.BtModules.TryGetValue(m_btIndex, out CModeSwitch.BtModule module) ? module : null;
        }
    }

    /// <summary>Requests not answered yet; none, as the stand-in answers at once</summary>
    public int PendingRequests => 0;

    public bool ReadStatus(ushort* status)
    {
        CModeSwitch.BtModule module = Module;
        if (module == null)
            return false;
        *status = module.Status;
        return true;
    }

    public bool EnablePairing(bool enable)
    {
        CModeSwitch.BtModule module = Module;
        if (module == null)
            return false;
        module.Pairing = enable;
        return true;
    }

    /// <summary>Sends the request (data: the page to write); the callback gets the page read or written</summary>
    public bool Request(CBtRequest request, aj* data)
    {
        CModeSwitch.BtModule module = Module;
        if (module == null)
            return false;
        fixed (CBtIo* self = &this)
        {
            int response = 0;
            byte[] page;
            if (request.write != 0)
            {
                page = new byte[aj.Size];
                Marshal.Copy((IntPtr)data, page, 0, aj.Size);
                module.Pages[(request.sector, request.page)] = page;
                self->m_page = *data;
            }
            else if (module.Pages.TryGetValue((request.sector, request.page), out page))
            {
                self->m_page = default(aj);
                Marshal.Copy(page, 0, (IntPtr)self->m_page.data, Math.Min(page.Length, aj.Size));
            }
            else
                response = 1;
            var callback = (delegate* unmanaged[Stdcall]<int, int, CBtRequest, aj*, void*, void>)m_onDataReady;
            callback(m_btIndex, response, request, &self->m_page, m_userData);
        }
        return true;
    }
}

/// <summary>The system functions that the device layer calls as members of &lt;Module&gt;.</summary>
public static partial class Module1
{
    /// <summary>Milliseconds since the system started (winmm timeGetTime); wraps after 49.7 days</summary>
    public static uint timeGetTime()
    {
        return (uint)Environment.TickCount;
    }
}

/// <summary>The native HIT calibration block of the product data (1556 bytes), read by byte offsets.</summary>
[StructLayout(LayoutKind.Sequential, Size = 1556)]
public struct bh
{
}

/// <summary>The native REM product data of both probes (556 bytes, a 140-byte record per side), read by byte offsets.</summary>
[StructLayout(LayoutKind.Sequential, Size = 556)]
public struct CRemProductData3
{
}
