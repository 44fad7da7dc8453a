/*
 * Checks how the shared-memory agent finds firmware simulators from files named in a common data
 * folder. Each search lists the files that carry the agent's prefix, reads a serial and an
 * optional API version from each name, and raises DeviceConnected for new devices and
 * DeviceDisconnected for devices whose file is gone. The agent subclass swaps in a loopback link,
 * so no simulator has to run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Peldador.Gen2.Core;
using Peldador.Gen2.Core.Interfaces;
using Peldador.Gen2.Detector.Agents;
using Peldador.Gen2.Detector.DeviceDescriptors;
using Xunit;

public class SimulatorDetectionTests
{
    private class Agent : Gen2DeviceMMFAgent
    {
        /// <summary>
        /// The prefix limits the search to this test's files, and the model is what each found
        /// descriptor carries.
        /// </summary>
        public Agent(string prefix) { m_deviceModel = DeviceModelCode.IM1PA; m_partialFileName = prefix; }
        protected override ILinkLayer GetMMFLink(string fileName, string mutexId, bool isMasterProcess) { return new LoopbackLink(); }
        protected override Gen2DeviceDescriptor GetDeviceDescriptor(ILinkLayer link, string serialNumber, int apiVersion)
        {
            return new Gen2DeviceDescriptor(m_deviceModel, false, apiVersion, link, serialNumber);
        }
    }

    [Fact]
    public void SimulatorFileNamesGiveSerialAndApiVersionAndRemovalDisconnects()
    {
        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Peldador\FirmwareSimulator");
        // A fresh prefix keeps files from other runs or from real simulators out of the result.
        string prefix = "T" + Guid.NewGuid().ToString("N");
        // The folder is deleted afterwards only if this test created it.
        bool created = !Directory.Exists(dir);
        Directory.CreateDirectory(dir);
        // SIMA has no version, SIMB gives version 3, SIMC has a non-numeric version and the last
        // name has too many parts; only the first two are expected to appear as devices.
        string[] names = { prefix + "_SIMA.txt", prefix + "_SIMB_3.txt", prefix + "_SIMC_x.txt", prefix + "_a_b_c.txt" };
        try
        {
            foreach (string name in names) File.WriteAllText(Path.Combine(dir, name), "");
            var agent = new Agent(prefix);
            agent.Initialize(new object());
            var connected = new List<Gen2DeviceDescriptor>();
            var disconnected = new List<Gen2DeviceDescriptor>();
            agent.DeviceConnected += (s, e) => connected.Add((Gen2DeviceDescriptor)e.DeviceDescriptor);
            agent.DeviceDisconnected += (s, e) => disconnected.Add((Gen2DeviceDescriptor)e.DeviceDescriptor);

            agent.SearchDevices();
            agent.SearchDevices(); // already known devices are not reported twice

            // A name without a version gets API version 1.
            Assert.Equal(new[] { "SIMA:1", "SIMB:3" }, connected.Select(d => d.SerialNumber + ":" + d.APIVersion).OrderBy(x => x));
            Assert.All(connected, d => Assert.Equal(DeviceModelCode.IM1PA, d.ModelCode));

            // Removing SIMA's file makes the next search report it as disconnected, which leaves
            // SIMB as the one connected device.
            File.Delete(Path.Combine(dir, names[0]));
            agent.SearchDevices();
            Assert.Equal("SIMA", Assert.Single(disconnected).SerialNumber);
            Assert.Equal("SIMB", ((Gen2DeviceDescriptor)Assert.Single(agent.RetrieveConnectedDevices())).SerialNumber);
        }
        finally
        {
            // File.Delete does not throw for a file that is already gone, so the SIMA file removed
            // above causes no error here.
            foreach (string name in names) File.Delete(Path.Combine(dir, name));
            if (created) Directory.Delete(dir);
        }
    }
}
