/*
 * Base class for the detection strategies. It holds the model code and the VID/PID strings it
 * recognizes. CreateDeviceDescriptor picks the VID/PID found in a dependent id and passes both to
 * the derived BuildDeviceDescriptor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldador.Gen2.Core;
using Peldador.Gen2.Detector.DeviceDescriptors;
using Peldador.Gen2.Detector.Interfaces;

namespace Peldador.Gen2.Detector.USBDeviceDetectionStrategies
{
    /// <summary>
    /// Base for the per-model strategies: finds which VID/PID a dependent id carries and lets the
    /// derived class build the descriptor from it.
    /// </summary>
    internal abstract class BaseUSBDeviceDetectionStrategy : IUSBDeviceDetectionStrategy
    {
        protected DeviceModelCode m_deviceModelCode;

        private readonly List<string> m_vidPid;

        protected BaseUSBDeviceDetectionStrategy(DeviceModelCode modelCode, List<string> vidPid)
        {
            m_deviceModelCode = modelCode;
            m_vidPid = vidPid;
        }

        public IReadOnlyCollection<string> VidPid
        {
            // Wraps the live list rather than a copy, so callers cannot change it but do see any
            // later change made through m_vidPid.
            get { return m_vidPid.AsReadOnly(); }
        }

        public UniqueDeviceInstanceDescriptor CreateDeviceDescriptor(string dependentId)
        {
            // A case-insensitive substring match where the first entry in list order wins; First
            // throws InvalidOperationException if no entry is found in dependentId.
            string currentVidPid = m_vidPid.First(x => dependentId.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0);
            return BuildDeviceDescriptor(currentVidPid, dependentId);
        }

        public string GetDeviceSerialNumber(string dependentId)
        {
            // Builds the whole descriptor only to read its serial number, so it throws in the same
            // cases as CreateDeviceDescriptor.
            return CreateDeviceDescriptor(dependentId).SerialNumber;
        }

        protected abstract UniqueDeviceInstanceDescriptor BuildDeviceDescriptor(string currentVidPid, string dependentId);
    }
}
