/*
 * Holds the state of a sound monitor: whether it is active, which of signal, masking and talkback
 * are enabled, their levels, and the signal side. It calls the abstract Update after each real
 * change so that a derived class can apply it. Level setters clamp to their range tuples before
 * comparing, so out-of-range writes land on the nearest limit and writing the same value again
 * does nothing. The enable and level setters also raise PropertyChanged, while IsActive and
 * SignalSide call Update without raising it. SuspendUpdate and ResumeUpdate keep a nesting counter
 * that the setters do not consult; IsUpdateSuspended exposes it to derived code.
 */
using System;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Base Sound monitor which may be inherited by software monitors.
    /// </summary>
    public abstract class BaseSoundMonitor : IHardwareMonitor
    {
        protected bool m_isActive;
        protected bool m_isSignalEnabled;
        protected bool m_isMaskingEnabled;
        protected bool m_isTalkBackEnabled;
        protected double m_signalLevel;
        protected double m_maskingLevel;
        protected double m_talkbackLevel;
        protected Earside m_signalSide;
        /// <summary>
        /// A nesting depth, not a flag: each SuspendUpdate adds one and each ResumeUpdate takes one
        /// away.
        /// </summary>
        protected int m_isUpdateSuspended;

        /// <summary>
        /// Signal and masking levels range from 0 to 100 and talkback from 0 to 50; the constructor
        /// assigns the same values again.
        /// </summary>
        protected Tuple<double, double> m_signalLevelRange = new Tuple<double, double>(0, 100);
        protected Tuple<double, double> m_maskingLevelRange = new Tuple<double, double>(0, 100);
        protected Tuple<double, double> m_talkBackLevelRange = new Tuple<double, double>(0, 50);

        /// <summary>
        /// Reference this property to enable devices to send us notification events
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Called by every setter after a real change and by the outermost ResumeUpdate that asks
        /// for an update.
        /// </summary>
        protected abstract void Update();

        /// <summary>
        /// With no subscribers the null-conditional call does nothing, so setters can raise events
        /// without checking.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // Add null ref protection
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


        public BaseSoundMonitor()
        {
            // Force the properties!
            m_signalSide = Earside.Left;
            m_signalLevelRange = new Tuple<double, double>(0, 100);
            m_maskingLevelRange = new Tuple<double, double>(0, 100);
            m_talkBackLevelRange = new Tuple<double, double>(0, 50);
            // Levels start at -1, outside every range, so the first assignment of any value, even
            // 0 after clamping, counts as a change and triggers Update.
            m_signalLevel = -1;
            m_maskingLevel = -1;
            m_talkbackLevel = -1;
            m_signalSide = Earside.Left;
        }


        public virtual MonitorCapabilities Capabilities
        {
            // Reports the full set of capabilities unless a derived monitor narrows it.
            get { return MonitorCapabilities.mcAll; }
        }

        public virtual bool IsActive
        {
            get { return m_isActive; }

            set
            {
                // Only a real change calls Update; this setter raises no PropertyChanged.
                if (m_isActive != value)
                {
                    m_isActive = value;
                    Update();
                }
            }
        }

        public virtual bool IsSignalEnabled
        {
            get { return m_isSignalEnabled; }

            set
            {
                if (m_isSignalEnabled != value)
                {
                    m_isSignalEnabled = value;
                    Update();
                    OnPropertyChanged("IsSignalEnabled");
                }
            }
        }

        public virtual bool IsMaskingEnabled
        {
            get { return m_isMaskingEnabled; }

            set
            {
                if (m_isMaskingEnabled != value)
                {
                    m_isMaskingEnabled = value;
                    Update();
                    OnPropertyChanged("IsMaskingEnabled");
                }
            }
        }

        public virtual bool IsTalkBackEnabled
        {
            get { return m_isTalkBackEnabled; }

            set
            {
                if (m_isTalkBackEnabled != value)
                {
                    m_isTalkBackEnabled = value;
                    Update();
                    OnPropertyChanged("IsTalkBackEnabled");
                }
            }
        }

        public virtual double SignalLevel
        {
            get { return m_signalLevel; }

            set
            {
                // Clamping goes through the virtual range property, so a derived range applies
                // here; for example, with 0 to 100, 120 becomes 100 and -5 becomes 0.
                if (value < SignalLevelRange.Item1)
                    value = SignalLevelRange.Item1;

                if (value > SignalLevelRange.Item2)
                    value = SignalLevelRange.Item2;

                // An exact double comparison, so a value that clamps to the current level causes
                // no Update and no event.
                if (m_signalLevel != value)
                {
                    m_signalLevel = value;
                    Update();
                    OnPropertyChanged("SignalLevel");
                }
            }
        }

        /// <summary>
        /// The setter reads this property rather than the field, so overriding it changes the
        /// clamping limits.
        /// </summary>
        public virtual Tuple<double, double> SignalLevelRange
        {
            get
            {
                return m_signalLevelRange;
            }
        }

        public double SignalLevelMin => SignalLevelRange.Item1;

        public double SignalLevelMax => SignalLevelRange.Item2;


        public virtual Tuple<double, double> MaskingLevelRange
        {
            get
            {
                return m_maskingLevelRange;
            }
        }


        public virtual double MaskingLevel
        {
            get { return m_maskingLevel; }

            set
            {
                if (value < MaskingLevelRange.Item1)
                    value = MaskingLevelRange.Item1;

                if (value > MaskingLevelRange.Item2)
                    value = MaskingLevelRange.Item2;

                if (m_maskingLevel != value)
                {
                    m_maskingLevel = value;
                    Update();
                    OnPropertyChanged("MaskingLevel");
                }
            }
        }


        public virtual double TalkBackLevel
        {
            get { return m_talkbackLevel; }

            set
            {
                // The talkback range is narrower: with 0 to 50, a write of 70 is stored as 50.
                if (value < TalkBackLevelRange.Item1)
                    value = TalkBackLevelRange.Item1;

                if (value > TalkBackLevelRange.Item2)
                    value = TalkBackLevelRange.Item2;

                if (m_talkbackLevel != value)
                {
                    m_talkbackLevel = value;
                    Update();
                    OnPropertyChanged("TalkBackLevel");
                }
            }
        }


        public virtual Tuple<double, double> TalkBackLevelRange
        {
            get 
            { 
                return m_talkBackLevelRange;
            }
        }

        public double TalkBackLevelMin => TalkBackLevelRange.Item1;

        public double TalkBackLevelMax => TalkBackLevelRange.Item2;


        public virtual Earside SignalSide
        {
            get { return m_signalSide; }

            set
            {
                // Like IsActive, a change calls Update but raises no PropertyChanged.
                if (m_signalSide != value)
                {
                    m_signalSide = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// A null action returns at once without touching the counter. Otherwise the action runs
        /// suspended and ResumeUpdate(true) runs in finally, so Update still follows when the
        /// action throws.
        /// </summary>
        public virtual void SuspendUpdate(Action action)
        {
            if (action == null)
            {
                GC.KeepAlive(this);
                return;
            }

            SuspendUpdate();
            try
            {
                action();
            }
            finally
            {
                ResumeUpdate(true);
            }
        }


        public virtual void SuspendUpdate()
        {
            m_isUpdateSuspended++;
        }


        /// <summary>
        /// Throws when there was no matching SuspendUpdate. Update runs only when the count returns
        /// to zero and doUpdate is true; after two suspends, only the second resume can update.
        /// </summary>
        public virtual void ResumeUpdate([MarshalAs(UnmanagedType.I1)] bool doUpdate)
        {
            if (--m_isUpdateSuspended < 0)
                throw new Exception("BaseSoundMonitor: Resume called more times than suspend");

            if (m_isUpdateSuspended == 0 && doUpdate)
                Update();
        }


        public bool IsUpdateSuspended
        {
            get
            {
                return m_isUpdateSuspended > 0;
            }
        }
    }
}
