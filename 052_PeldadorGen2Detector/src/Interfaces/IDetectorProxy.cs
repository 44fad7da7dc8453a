/*
 * Lets a client choose which sniffer types run and register or remove subscribers for device
 * notifications.
 */
using System.Collections.Generic;

namespace Peldador.Gen2.Detector.Interfaces
{
   public interface IDetectorProxy
   {
      void ConfigureDeviceDetection(IReadOnlyList<DeviceSnifferType> snifferTypes);
      void Subscribe(IDetectorSubscriber subscriber);
      void Unsubscribe(IDetectorSubscriber subscriber);
   }
}
