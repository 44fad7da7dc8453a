/*
 * Strategy that, from a dependent ID string, builds a unique device descriptor or reads a serial
 * number, and exposes a collection of VidPid strings.
 */
using System.Collections.Generic;

using Peldador.Gen2.Detector.DeviceDescriptors;

namespace Peldador.Gen2.Detector.Interfaces
{
   interface IUSBDeviceDetectionStrategy
   {
      UniqueDeviceInstanceDescriptor CreateDeviceDescriptor(string dependentId);
      string GetDeviceSerialNumber(string dependentId);
      IReadOnlyCollection<string> VidPid { get; }
   }
}
