/*
 * Exposes a Windows device whose Open builds a VROAAuxControl tied to it; callers fetch that
 * control through GetInterface, and the latency and connection properties read from it.
 */
namespace Modules.VROA.AUXControl
{
    using System;
    using System.Runtime.InteropServices;
    using Common;
    using Common.Interfaces.Hardware;
    using Common.SuiteTools;
    using Common.SuiteTools.Extensions;
    using Hardware.WinHardware;

    public class VROAAuxDevice : BaseWinDevice
    {
        private VROAAuxControl? m_auxControl;

        /// <inheritdoc/>
        public override bool Open([MarshalAs(UnmanagedType.Bool)] bool quickOpen)
        {
            // Each Open replaces the control with a new one; the properties below dereference it
            // without a null check, so Open must run before they are read.
            m_auxControl = new VROAAuxControl(this);
            return base.Open(quickOpen);
        }

        /// <inheritdoc/>
        public override T? GetInterface<T>() where T : class
        {
            try
            {
                // Only the exact VROAAuxControl type matches; any other T, including interfaces it
                // implements, gets null, as does a call made before Open.
                if (typeof(T) == typeof(VROAAuxControl))
                {
                    return m_auxControl as T;
                }
            }
            catch (Exception ex)
            {
                ex.ReportException();
            }

            return null;
        }

        /// <inheritdoc/>
        public override uint PlaybackLatency
        {
            get
            {
                uint playbackLatency = (uint)m_auxControl!.PlaybackLatency;
                // Keeps this device reachable until the control has been read.
                GC.KeepAlive(this);
                return playbackLatency;
            }
        }

        /// <inheritdoc/>
        public override bool IsConnected
        {
            [return: MarshalAs(UnmanagedType.Bool)]
            get
            {
                bool isDeviceConnected = m_auxControl!.IsDeviceConnected;
                GC.KeepAlive(this);
                return isDeviceConnected;
            }
        }

    }
}
