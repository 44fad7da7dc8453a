/*
 * Runs device detection for one product and fans its results out to subscribers.
 * ConfigureDeviceDetection creates one sniffer for each requested kind and wires its connect and
 * disconnect events to this proxy. It then fills the sniffer with the agents the derived class
 * returns and starts it. Subscribers receive the devices already connected when they subscribe,
 * and later changes through the forwarded events. A single lock object is shared by the proxy,
 * every sniffer and every agent, so changes to the sniffer and subscriber lists never interleave
 * with each other.
 */
using System;
using System.Collections.Generic;
using Peldador.Gen2.Detector.DeviceDescriptors;
using Peldador.Gen2.Detector.EventArgTypes;
using Peldador.Gen2.Detector.Interfaces;
using Peldador.Gen2.Detector.Sniffers;

namespace Peldador.Gen2.Detector
{
    /// <summary>
    /// Base of the product detector proxies: runs one sniffer per configured kind with the agents
    /// the derived proxy supplies, and passes connected and disconnected devices to the subscribers.
    /// </summary>
    public abstract class DetectorProxy : IDetectorProxy
    {
        /// <summary>
        /// Handed to every sniffer and, through it, to every agent, so all of them synchronize on
        /// this one object.
        /// </summary>
        private readonly object m_detectorLock = new object();
        private readonly List<IDeviceSniffer> m_sniffers = new List<IDeviceSniffer>();
        private readonly List<IDetectorSubscriber> m_subscribers = new List<IDetectorSubscriber>();

        /// <summary>
        /// The agents of this product for one sniffer kind.
        /// </summary>
        internal abstract IEnumerable<ISnifferAgent> CreateAgents(DeviceSnifferType snifferType);

        /// <summary>
        /// Each listed type creates a new sniffer, so a type listed twice, or a second call, adds
        /// sniffers beside the existing ones.
        /// </summary>
        public void ConfigureDeviceDetection(IReadOnlyList<DeviceSnifferType> snifferTypes)
        {
            lock (m_detectorLock)
            {
                foreach (DeviceSnifferType snifferType in snifferTypes)
                {
                    IDeviceSniffer sniffer = CreateSniffer(snifferType);
                    // The handlers are attached before agents are added and detection starts, so
                    // events raised from then on reach the proxy.
                    sniffer.DeviceConnected += OnDeviceConnected;
                    sniffer.DeviceDisconnected += OnDeviceDisconnected;
                    foreach (ISnifferAgent agent in CreateAgents(snifferType))
                    {
                        sniffer.AddAgent(agent);
                    }
                    sniffer.StartDetection();
                    // The sniffer is listed only after it has started; if a step above throws, it
                    // is not kept.
                    m_sniffers.Add(sniffer);
                }
            }
        }

        /// <summary>
        /// A new subscriber is told at once of the devices already connected.
        /// </summary>
        public void Subscribe(IDetectorSubscriber subscriber)
        {
            lock (m_detectorLock)
            {
                // The subscriber is added before the replay, so a connect reported on another
                // thread after the lock is released reaches it as well.
                m_subscribers.Add(subscriber);
                foreach (IDeviceSniffer sniffer in m_sniffers)
                {
                    // The replay runs under the shared lock, so it cannot interleave with
                    // ConfigureDeviceDetection or GetSubscribers.
                    foreach (DeviceInstanceDescriptor device in sniffer.RetrieveConnectedDevices())
                    {
                        subscriber.NotifyConnectedDevice(device);
                    }
                }
            }
        }

        public void Unsubscribe(IDetectorSubscriber subscriber)
        {
            lock (m_detectorLock)
            {
                m_subscribers.Remove(subscriber);
            }
        }

        private IDeviceSniffer CreateSniffer(DeviceSnifferType snifferType)
        {
            switch (snifferType)
            {
                // Both USB device kinds use the same sniffer class; they differ only in the agents
                // CreateAgents returns for each kind.
                case DeviceSnifferType.USBDevice:
                case DeviceSnifferType.USBDeviceDfu:
                    return new USBDevicesSniffer(m_detectorLock);
                case DeviceSnifferType.USBStorage:
                    return new USBStorageSniffer(m_detectorLock);
                default:
                    throw new NotSupportedException("Unsupported sniffer type: " + snifferType);
            }
        }

        /// <summary>
        /// Notifies a snapshot taken under the lock, so a subscriber may subscribe or unsubscribe
        /// while being notified.
        /// </summary>
        private void OnDeviceConnected(object sender, DeviceInstanceEventArgs e)
        {
            foreach (IDetectorSubscriber subscriber in GetSubscribers())
            {
                subscriber.NotifyConnectedDevice(e.DeviceDescriptor);
            }
        }

        private void OnDeviceDisconnected(object sender, DeviceInstanceEventArgs e)
        {
            foreach (IDetectorSubscriber subscriber in GetSubscribers())
            {
                subscriber.NotifyDisconnectedDevice(e.DeviceDescriptor);
            }
        }

        /// <summary>
        /// Returns a copy, so the loops that notify subscribers run without holding the lock.
        /// </summary>
        private List<IDetectorSubscriber> GetSubscribers()
        {
            lock (m_detectorLock)
            {
                return new List<IDetectorSubscriber>(m_subscribers);
            }
        }
    }
}
