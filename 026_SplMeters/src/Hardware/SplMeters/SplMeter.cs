/*
 * Binds the wrapper to one native device object and to the settings class above. Settings are read
 * lazily from the settings manager service the first time they are needed, and Connect runs
 * PrepareSettings before the base connect on every attempt. Both Dispose and the finalizer run
 * DisposeInternal and then the base Dispose.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Seldavex.MvvmTools.Services;

namespace Hardware.SplMeters
{
    public partial class SplMeter : SplMeterWrapper
    {
        /// <summary>
        /// Native device object; GetSplMeter returns it cast to the CSPLMeter type that the base
        /// class works with.
        /// </summary>
        private unsafe CSPLMeterDevice* m_splMeter;
        private LarsonDavis800BSettings m_settings;

        ~SplMeter()
        {
            Dispose(false);
        }

        public override Type GetSettingsType()
        {
            var settingsType = typeof(LarsonDavis800BSettings);
            // Keeps this instance reachable up to this point, so the finalizer cannot run while
            // the call is still in progress.
            GC.KeepAlive(this);

            return settingsType;
        }

        /// <summary>
        /// get and/or set the instrument settings (GUI updates current setting object, see RootSetting.SetProperty).
        /// </summary>
        public override Common.Interfaces.Hardware.ISplMeterSettings Settings
        {
            get
            {
                return GetSettings();
            }
            set
            {
                // The cast throws InvalidCastException for any other settings type; null passes
                // the cast, and the next read then fetches settings from the settings manager
                // again.
                m_settings = (LarsonDavis800BSettings)value;
                PrepareSettings();
            }
        }

        protected override unsafe CSPLMeter* GetSplMeter()
        {
            return (CSPLMeter*)m_splMeter;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool Connect()
        {
            PrepareSettings();
            return base.Connect();
        }

        private Common.Interfaces.Hardware.ISplMeterSettings GetSettings()
        {
            // if we don't have settings yet, fetch them from current settings
            if (m_settings == null)
            {
                // Resolved only while no settings are held, so later reads return the cached
                // object until the Settings setter replaces it.
                var settingsManager = SeldavexServiceProvider.Resolve<Common.Interfaces.Setup.ISettingsManager>();
                m_settings = settingsManager.GetSetting<LarsonDavis800BSettings>();
            }

            GC.KeepAlive(this);
            return m_settings;
        }
        #region destructor support

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The finally makes sure the base Dispose still runs if DisposeInternal throws;
                // the two branches differ only in the flag passed on.
                try
                {
                    DisposeInternal();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    DisposeInternal();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        #endregion
    }
}
