/*
 * Contract for one detection agent: it raises connect and disconnect events, is initialized with a
 * lock object passed in from outside, and reports its connected devices read-only.
 */
using System;
using System.Collections.ObjectModel;

using Peldador.Gen2.Detector.DeviceDescriptors;
using Peldador.Gen2.Detector.EventArgTypes;

namespace Peldador.Gen2.Detector.Interfaces
{
   interface ISnifferAgent
   {
      event EventHandler<DeviceInstanceEventArgs> DeviceConnected;
      event EventHandler<DeviceInstanceEventArgs> DeviceDisconnected;

      void Initialize(Object detectorLock);

      ReadOnlyCollection<DeviceInstanceDescriptor> RetrieveConnectedDevices();
   }
}
