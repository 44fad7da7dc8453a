/*
 * Adds the constructor and the IsPlaying property of the playback control; setting IsPlaying to a
 * new value changes both channels' presentation within one suspended update.
 */
using System;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Cores.AudCore
{
    /// <summary>
    /// Rest of BaseAudPlaybackControl.
    /// </summary>
    public abstract partial class BaseAudPlaybackControl
    {
        protected BaseAudPlaybackControl(IHardware hardware, IntPtr hwnd)
            : base(hardware, hwnd)
        {
        }

        /// <summary>
        /// Playing presents each channel whose side the enabled output includes; stopping takes
        /// both off.
        /// </summary>
        bool IPlaybackControl.IsPlaying
        {
            get
            {
                return this.m_isPlaying;
            }
            set
            {
                if (this.m_isPlaying != value)
                {
                    this.m_isPlaying = value;
                    // Suspending lets both channel changes be applied together when
                    // ResumeUpdate(true) runs.
                    base.SuspendUpdate();
                    for (int i = 0; i < 2; i++)
                    {
                        // Channel i is presented only while playing and when the enabled output
                        // includes index i; turning playing off clears both channels.
                        base.Channels[i].IsSignalPresented = this.m_isPlaying && this.m_enabledOutput.Includes(i);
                    }
                    base.ResumeUpdate(true);
                }
            }
        }
    }
}
