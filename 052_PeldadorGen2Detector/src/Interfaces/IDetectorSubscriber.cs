/*
 * Callback contract a subscriber implements to be told when a device instance connects or
 * disconnects.
 */
using Peldador.Gen2.Detector.DeviceDescriptors;

namespace Peldador.Gen2.Detector.Interfaces
{
   public interface IDetectorSubscriber
   {
      void NotifyConnectedDevice(DeviceInstanceDescriptor deviceDescriptor);
      void NotifyDisconnectedDevice(DeviceInstanceDescriptor deviceDescriptor);
   }
}
