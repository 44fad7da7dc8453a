/*
 * Describes one streaming device by name, device id, hardware id and GUID, either set directly or
 * copied from native device data. Equals and Match compare hardware ids loosely. Equal strings
 * match, and otherwise ids that ParseHardwareId can split match when vid and pid agree and mif
 * agrees or is -1 on either side. GetHashCode uses only the result of ParseVidPid on HardwareId.
 */
using Common.Interfaces.Core.Common;
using static CPixAudio;
using System;


namespace Cores.CoreEx
{
  public partial class StreamingDeviceInformation : IStreamingDeviceInfo
  {
    private string mDeviceName, mDeviceId, mHardwareId;
    private Guid mDeviceGuid;

    public StreamingDeviceInformation(string name)
    {
      DeviceName = name;
    }

    public unsafe StreamingDeviceInformation(__CPixDeviceData* deviceData)
    {
      Parse(deviceData);
    }

    public unsafe StreamingDeviceInformation(CPixAudioDevice* device)
    {
      // Parses the device data embedded in the native device record.
      Parse(&device->Device);
    }

    public StreamingDeviceInformation()
    {

    }

    public virtual string DeviceName
    {
      get => mDeviceName;

      set => mDeviceName = value;
    }

    public virtual string DeviceId
    {
      get => mDeviceId;

      set => mDeviceId = value;
    }

    public virtual string HardwareId
    {
      get => mHardwareId;

      set => mHardwareId = value;
    }

    public virtual Guid DeviceGuid
    {
      get => mDeviceGuid;

      set => mDeviceGuid = value;
    }

    public bool Match(IStreamingDeviceInfo deviceInfo)
    {
      var match = Match(HardwareId, deviceInfo.HardwareId);

      GC.KeepAlive(this);

      return match;
    }

    public virtual bool Match(string hardwareId)
    {
      var match = Match(HardwareId, hardwareId);

      GC.KeepAlive(this);

      return match;
    }

    public static bool Match(string hardwareId1, string hardwareId2)
    {
      // Also true when both ids are null.
      if (hardwareId1 == hardwareId2)
      {
        return true;
      }

      if (ParseHardwareId(hardwareId1, out var vid1, out var pid1, out var mif1) && ParseHardwareId(hardwareId2, out var vid2, out var pid2, out var mif2))
      {
        // Example: equal vid and pid with mif -1 on one side and 2 on the other match, while mif 1
        // against 2 does not.
        if (vid1 == vid2 && pid1 == pid2 && (mif1 == -1 || mif2 == -1 || mif1 == mif2))
        {
          return true;
        }
      }

      return false;
    }

    public override bool Equals(object o)
    {
      if (o == this)
      {
        return true;
      }

      if (o == null)
      {
        return false;
      }

      var other = o as IStreamingDeviceInfo;

      if (other == null)
      {
        return false;
      }

      // Two null hardware ids count as equal, and exactly one null falls through to false without
      // calling Match.
      if (HardwareId == null && other.HardwareId == null)
      {
        GC.KeepAlive(this);

        return true;
      }

      if (HardwareId != null && other.HardwareId != null)
      {
        var match = Match(HardwareId, other.HardwareId);

        GC.KeepAlive(this);

        return match;
      }

      GC.KeepAlive(this);

      return false;
    }

    public override int GetHashCode()
    {
      // A null result from ParseVidPid hashes to 0.
      var hashCode = ParseVidPid(HardwareId) != null ? ParseVidPid(HardwareId).GetHashCode() : 0;

      GC.KeepAlive(this);

      return hashCode;
    }

    private unsafe void Parse(__CPixDeviceData* deviceData)
    {
      // Each native text buffer is copied into a new managed string up to its terminating null.
      DeviceName = new string(deviceData->Name);
      DeviceId = new string(deviceData->MMDeviceId);
      HardwareId = new string(deviceData->HardwareId);

      // The GUID is rebuilt from its three leading fields and the eight bytes of Id4 in order.
      var guid = new Guid(deviceData->Guid.Id1, deviceData->Guid.Id2, deviceData->Guid.Id3, deviceData->Guid.Id4[0], deviceData->Guid.Id4[1], deviceData->Guid.Id4[2], deviceData->Guid.Id4[3], deviceData->Guid.Id4[4], deviceData->Guid.Id4[5], deviceData->Guid.Id4[6], deviceData->Guid.Id4[7]);

      DeviceGuid = guid;

      GC.KeepAlive(this);
    }
  }
}
