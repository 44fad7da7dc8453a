/*
 * Common part of every sniffer. It keeps a list of agents that all share the detector lock. Each
 * connect or disconnect an agent raises is raised again with the sniffer as sender.
 * RetrieveConnectedDevices gathers the devices of all agents into one list. Derived classes supply
 * only StartDetection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Peldador.Gen2.Detector.DeviceDescriptors;
using Peldador.Gen2.Detector.EventArgTypes;
using Peldador.Gen2.Detector.Interfaces;

namespace Peldador.Gen2.Detector.Sniffers
{
    /// <summary>
    /// Base for sniffers: keeps the agents, hands them the detector lock and forwards their
    /// connect and disconnect events.
    /// </summary>
    internal abstract class BaseSniffer : IDeviceSniffer
    {
        /// <summary>
        /// Not owned by the sniffer; the proxy that created it locks on this same object.
        /// </summary>
        protected readonly object m_lock;
        protected readonly List<ISnifferAgent> m_agents;

        public event EventHandler<DeviceInstanceEventArgs> DeviceConnected;
        public event EventHandler<DeviceInstanceEventArgs> DeviceDisconnected;

        protected BaseSniffer(object detectorLock)
        {
            m_lock = detectorLock;
            m_agents = new List<ISnifferAgent>();
        }

        public abstract void StartDetection();

        /// <summary>
        /// An agent already registered is left as it is.
        /// </summary>
        public virtual void AddAgent(ISnifferAgent agent)
        {
            lock (m_lock)
            {
                // Contains uses the agent's default equality, so an agent already in the list is
                // never initialized or hooked a second time.
                if (m_agents.Contains(agent))
                {
                    return;
                }

                // The agent receives the lock before its events are hooked and before it appears
                // in the list.
                agent.Initialize(m_lock);
                agent.DeviceConnected += OnDeviceConnected;
                agent.DeviceDisconnected += OnDeviceDisconnected;
                m_agents.Add(agent);
            }
        }

        public ReadOnlyCollection<DeviceInstanceDescriptor> RetrieveConnectedDevices()
        {
            lock (m_lock)
            {
                // SelectMany is lazy, so ToList is needed to query every agent while the lock is
                // still held.
                return m_agents.SelectMany(x => x.RetrieveConnectedDevices()).ToList().AsReadOnly();
            }
        }

        protected virtual void OnDeviceConnected(object sender, DeviceInstanceEventArgs e)
        {
            // The sender is replaced by this sniffer; the descriptor is passed on as it is.
            DeviceConnected?.Invoke(this, e);
        }

        protected virtual void OnDeviceDisconnected(object sender, DeviceInstanceEventArgs e)
        {
            DeviceDisconnected?.Invoke(this, e);
        }
    }
}
