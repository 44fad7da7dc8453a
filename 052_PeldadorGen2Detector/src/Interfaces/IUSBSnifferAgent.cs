/*
 * Agent contract that receives WMI management objects for USB devices, one method for connects and
 * one for disconnects.
 */
using System.Management;

using Peldador.Gen2.Detector.EventArgTypes;

namespace Peldador.Gen2.Detector.Interfaces
{
   interface IUSBSnifferAgent : ISnifferAgent
   {
      void ProcessConnectedDevice(ManagementBaseObject obj);
      void ProcessDisconnectedDevice(ManagementBaseObject obj);
   }
}
