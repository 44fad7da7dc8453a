/*
 * Abstract base that implements ISplMeter over a native meter pointer, which each subclass
 * supplies through GetSplMeter. Its Settings property returns null and ignores assignments, and
 * its Dispose(bool) does nothing; SplMeter overrides both. The public Dispose calls Dispose(true)
 * and then suppresses finalization.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
namespace Hardware.SplMeters
{
    public abstract partial class SplMeterWrapper : Common.Interfaces.Hardware.ISplMeter
    {
        protected Common.Interfaces.Hardware.ISplMeterInformation m_information;
        protected Common.Interfaces.Hardware.ISplMeterStreaming m_streaming;

        public enum LevelStatus
        {
            LevelError = int.MinValue /*-2147483648*/,
        }

        public abstract System.Type GetSettingsType();
        protected abstract unsafe CSPLMeter* GetSplMeter();
        public SplMeterWrapper()
            : base()
        {
        }

        private void SplMeterWrapper_OnCalibrationDoneEvent()
        {
        }

        private void SplMeterWrapper_OnStreamingBlockDone()
        {
        }

        /// <summary>
        /// get and/or set the instrument settings (GUI updates current setting object, see RootSetting.SetProperty).
        /// </summary>
        public virtual Common.Interfaces.Hardware.ISplMeterSettings Settings
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Lets derived code reach the pointer without calling the abstract GetSplMeter by name.
        /// </summary>
        protected unsafe CSPLMeter* AsSplMeter()
        {
            return GetSplMeter();
        }
        #region destructor support

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from calling Dispose(false) again once Dispose(true) has already
            // run.
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }

        #endregion
    }
}
