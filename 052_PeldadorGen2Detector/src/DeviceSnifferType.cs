/*
 * Lists the kinds of device sniffers the detector can be configured with; None is zero, the enum's
 * default value.
 */
using log4net;

using Peldador.Gen2.Detector.Agents;
using Peldador.Gen2.Detector.DeviceDescriptors;
using Peldador.Gen2.Detector.Interfaces;
using Peldador.Gen2.Detector.EventArgTypes;

namespace Peldador.Gen2.Detector
{
   public enum DeviceSnifferType
   {
      None = 0,
      MemoryMappedFile,
      USBDevice,
      USBStorage,
      IDSPeakCamera,
      USBDeviceDfu
   }
}
