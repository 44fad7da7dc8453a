/*
 * Holds a REM test's curve-type choice and one settings object per overlay, and passes change
 * notifications from whichever overlay objects are assigned on as notifications of this object.
 * Each overlay property's setter calls Set, which moves the event subscription from the old object
 * to the new one. OnSettingsChanged then forwards every event those objects raise. Assigning a
 * property only moves the subscription, and the events themselves come from the assigned objects.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Rem;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public class RemTestSettings : PropertyChangeHelper
    {
        protected readonly IRemViewModel m_remViewModel;

        /// <summary>
        /// Gets or sets the curve types
        /// </summary>
        public IList<RemCurveType> CurveTypes { get; set; }

        /// <summary>
        /// The current curve type
        /// </summary>
        public RemCurveType CurveType { get; set; }


        /// <summary>
        /// Each overlay backing field holds the object this instance is subscribed to. It must be
        /// written only through Set, or the old object keeps its handler and the new one never gets
        /// one.
        /// </summary>
        private IRemTargetOverlaySettings _targetOverlaySettings;
        public IRemTargetOverlaySettings TargetOverlaySettings
        {
            get { return _targetOverlaySettings; }
            set { Set(value, ref _targetOverlaySettings); }
        }

        private IRemThresholdOverlaySettings _thresholdOverlaySettings;
        public IRemThresholdOverlaySettings ThresholdOverlaySettings
        {
            get { return _thresholdOverlaySettings; }
            set { Set(value, ref _thresholdOverlaySettings); }
        }

        private IRemKemarOverlaySettings _kemarOverlaySettings;
        public IRemKemarOverlaySettings KemarOverlaySettings
        {
            get { return _kemarOverlaySettings; }
            set { Set(value, ref _kemarOverlaySettings); }
        }

        private IRemReurOverlaySettings _reurOverlaySettings;
        public IRemReurOverlaySettings ReurOverlaySettings
        {
            get { return _reurOverlaySettings; }
            set { Set(value, ref _reurOverlaySettings); }
        }

        private IRemMpoOverlaySettings _mpoOverlaySettings;
        public IRemMpoOverlaySettings MpoOverlaySettings
        {
            get { return _mpoOverlaySettings; }
            set { Set(value, ref _mpoOverlaySettings); }
        }

        private IRemPeaksAndValleysSettings _showPeaksAndValleysSettings;
        public IRemPeaksAndValleysSettings ShowPeaksAndValleysSettings
        {
            get { return _showPeaksAndValleysSettings; }
            set { Set(value, ref _showPeaksAndValleysSettings); }
        }

        private IRemSpeechOGramOverlaySettings _speechOGramOverlaySettings;
        public IRemSpeechOGramOverlaySettings SpeechOGramOverlaySettings
        {
            get { return _speechOGramOverlaySettings; }
            set { Set(value, ref _speechOGramOverlaySettings); }
        }

        private IRemHLOverlaySettings _hlOverlaySettings;
        public IRemHLOverlaySettings HLOverlaySettings
        {
            get { return _hlOverlaySettings; }
            set { Set(value, ref _hlOverlaySettings); }
        }

        /// <summary>
        /// T is limited to INotifyPropertyChanged so the handler can be attached. An equal value
        /// returns early, so assigning the current object again leaves exactly one handler rather
        /// than two. Null is accepted on either side.
        /// </summary>
        private void Set<T>(T value, ref T prop)
            where T : INotifyPropertyChanged
        {
            if (Equals(prop, value))
            {
                return;
            }

            if (prop != null)
            {
                // Detaching before the swap stops the replaced object from still forwarding its
                // changes here.
                prop.PropertyChanged -= OnSettingsChanged;
            }
            prop = value;
            // A null value leaves nothing subscribed until a non-null object is assigned.
            if (prop != null)
            {
                prop.PropertyChanged += OnSettingsChanged;
            }
        }

        /// <summary>
        /// Passes the overlay object's sender and event arguments unchanged to
        /// InvokePropertyChanged from PropertyChangeHelper.
        /// </summary>
        private void OnSettingsChanged(object sender, PropertyChangedEventArgs args)
        {
            InvokePropertyChanged(sender, args);
        }
    }
}
