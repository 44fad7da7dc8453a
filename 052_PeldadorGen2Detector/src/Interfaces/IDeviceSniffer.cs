/*
 * Contract for a sniffer that holds agents added through AddAgent, starts detection on request,
 * raises connect and disconnect events and returns the connected devices as a read-only
 * collection.
 */
using System;
using System.Collections.ObjectModel;

using Peldador.Gen2.Detector.Agents;
using Peldador.Gen2.Detector.DeviceDescriptors;
using Peldador.Gen2.Detector.EventArgTypes;

namespace Peldador.Gen2.Detector.Interfaces
{
   interface IDeviceSniffer
   {
      event EventHandler<DeviceInstanceEventArgs> DeviceConnected;
      event EventHandler<DeviceInstanceEventArgs> DeviceDisconnected;

      ReadOnlyCollection<DeviceInstanceDescriptor> RetrieveConnectedDevices();

      void AddAgent(ISnifferAgent agent);

      void StartDetection();
   }
}
