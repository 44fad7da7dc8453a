/*
 * Carries to event handlers the DeviceRemoval reason for a removed device; the reason is fixed at
 * construction.
 */
using System;

namespace WelvoVex
{
    public class DeviceRemovalEventArgs : EventArgs
    {
        public DeviceRemoval Reason { get; private set; }

        public DeviceRemovalEventArgs(DeviceRemoval reason)
        {
            Reason = reason;
        }
    }
}
