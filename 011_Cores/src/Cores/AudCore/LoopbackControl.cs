/*
 * Chooses an external streaming device to loop back into an audiometer and lists the candidates.
 * EnumerateDevices drops any device whose hardware id matches the audiometer's own hardware, and
 * can prepend a "none" entry. Setting Device while active runs CheckSelfDevice, marks the signal
 * type in the audiometer's global update flags and calls the audiometer's Update. Turning IsActive
 * on also runs CheckSelfDevice. The native context comes from the constructor, or from the
 * audiometer when none was given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Hardware;
using Cores.CoreEx;

namespace Cores.AudCore
{
    public partial class LoopbackControl : ILoopbackControl, IDisposable
    {
        /// <summary>
        /// May be null; GetContext then asks the audiometer for its context instead.
        /// </summary>
        protected unsafe CPixContext* m_context;

        protected BaseAudiometer m_audiometer;

        protected IStreamingDeviceInfo m_deviceInfo;

        protected bool m_isActive;

        public unsafe LoopbackControl(BaseAudiometer audiometer)
            : this(audiometer, null)
        {
        }

        public unsafe LoopbackControl(BaseAudiometer audiometer, CPixContext* context)
        {
            this.m_context = null;
            this.m_isActive = false;
            this.m_context = context;
            this.m_audiometer = audiometer;
        }

        public virtual IList<IStreamingDeviceInfo> EnumerateDevices(bool addNone)
        {
            IList<IStreamingDeviceInfo> list = StreamingDeviceInformation.Enumerate(false);
            for (int i = 0; i < list.Count; i++)
            {
                // With no HardwareIds list, only the single HardwareId is matched, and the break
                // stops after the first matching device is removed.
                if (this.m_audiometer.Hardware.HardwareIds == null)
                {
                    string hardwareId = list[i].HardwareId;
                    if (StreamingDeviceInformation.Match(this.m_audiometer.Hardware.HardwareId, hardwareId))
                    {
                        list.RemoveAt(i);
                        break;
                    }
                }
                else
                {
                    IList<string> hardwareIds = this.m_audiometer.Hardware.HardwareIds;
                    for (int j = 0; j < hardwareIds.Count; j++)
                    {
                        if (StreamingDeviceInformation.Match(hardwareIds[j], list[i].HardwareId))
                        {
                            int index = i;
                            // Decrementing i counters RemoveAt shifting the next device into slot
                            // i. For [A, B, C] with A matching, A is removed, i goes to -1 and
                            // then back to 0, so B is checked.
                            i--;
                            list.RemoveAt(index);
                            break;
                        }
                    }
                }
            }
            if (addNone)
            {
                // The entry built from a null id goes in at index 0, so it is always listed first.
                list.Insert(0, new StreamingDeviceInformation((string)null));
            }
            GC.KeepAlive(this);
            return list;
        }

        public virtual IStreamingDeviceInfo Device
        {
            get
            {
                return this.m_deviceInfo;
            }
            set
            {
                if (this.m_deviceInfo != value)
                {
                    this.m_deviceInfo = value;
                    // While inactive, the device is only stored; it is checked when IsActive later
                    // becomes true.
                    if (this.m_isActive)
                    {
                        this.CheckSelfDevice();
                        // The |= adds SignalType to the pending flags without clearing others, and
                        // the following Update applies them.
                        this.m_audiometer.m_globalUpdateFlags |= SignalUpdateFlags.SignalType;
                        this.m_audiometer.Update();
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        public virtual bool IsActive
        {
            get
            {
                return this.m_isActive;
            }
            set
            {
                if (value != this.m_isActive)
                {
                    this.m_isActive = value;
                    // Turning the loopback off only clears the flag; no device call is made.
                    if (this.m_isActive)
                    {
                        this.CheckSelfDevice();
                    }
                }
            }
        }

        public void Update()
        {
        }

        protected unsafe CPixContext* GetContext()
        {
            CPixContext* result;
            // A context passed to the constructor takes precedence over the audiometer's own.
            if (this.m_context != null)
            {
                result = this.m_context;
            }
            else
            {
                result = this.m_audiometer.GetContext();
            }
            GC.KeepAlive(this);
            return result;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
