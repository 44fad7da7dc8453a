using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Common.Interfaces.Core.Common;

namespace Cores.CoreEx
{
  /// <summary>
  /// Rest of StreamingDeviceInformation: the sound devices of the system and the USB ids in a
  /// hardware id ("...VID_0D8C&amp;PID_0012&amp;MI_00...").
  /// </summary>
  public partial class StreamingDeviceInformation
  {
    private static readonly Regex s_usbId = new Regex(@"VID_([0-9A-F]{4})&PID_([0-9A-F]{4})(?:&MI_([0-9A-F]{2}))?", RegexOptions.IgnoreCase);

    /// <summary>
    /// Lists the capture (input) or render (output) devices that the sound system has.
    /// </summary>
    public static unsafe IList<IStreamingDeviceInfo> Enumerate(bool isCapture)
    {
      var list = new List<IStreamingDeviceInfo>();
      var devices = CPixAudioDevices.Create(CPixAudio.getContext(), isCapture);

      for (var i = 0; i < devices->Count; ++i)
      {
        list.Add(new StreamingDeviceInformation(devices->GetDevice(i)));
      }

      CAudCoreCalls.Delete(devices);

      return list;
    }

    /// <summary>
    /// Reads vendor, product and interface number; the interface is -1 when the id has none.
    /// </summary>
    public static bool ParseHardwareId(string hardwareId, out int vid, out int pid, out int mif)
    {
      vid = pid = mif = -1;

      var match = hardwareId == null ? null : s_usbId.Match(hardwareId);
      if (match == null || !match.Success)
      {
        return false;
      }

      vid = int.Parse(match.Groups[1].Value, NumberStyles.HexNumber);
      pid = int.Parse(match.Groups[2].Value, NumberStyles.HexNumber);
      if (match.Groups[3].Success)
      {
        mif = int.Parse(match.Groups[3].Value, NumberStyles.HexNumber);
      }

      return true;
    }

    /// <summary>
    /// "VID_xxxx&amp;PID_xxxx" of the id in upper case, or null when it has none.
    /// </summary>
    private static string ParseVidPid(string hardwareId)
    {
      return ParseHardwareId(hardwareId, out var vid, out var pid, out _) ? $"VID_{vid:X4}&PID_{pid:X4}" : null;
    }
  }
}
