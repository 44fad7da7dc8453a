/*
 * Represents one output type for selection in the UI: the transducer mapped to it, how it is named
 * and drawn, and whether it can be used. The transducer is looked up by output type in the
 * transducer manager's output map on each read. When that map reports a change, the icon name is
 * refreshed and change notices are raised for the dependent properties. For output types that need
 * power, availability follows the external power monitor's IsPowered and is false when there is no
 * monitor. IsEnabled combines the user's flag with availability, and the two Create methods build
 * playback data from the current transducer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Common.Data.Aud.Common;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.Core.Aud;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudModule.ViewModels.Common
{
    /// <summary>
    /// ViewModel for an output device
    /// </summary>
    public partial class OutputViewModel : PropertyChangeHelper
    {
        private readonly OutputType m_outputType;
        private readonly ITransducerManager m_transducerManager;
        private readonly IExternalPowerMonitor m_externalPowerMonitor;
        private readonly ITransducerOutputMap m_outputMap;
        private string m_iconName;
        private bool m_isEnabled = true;
        private bool m_isAvailable = true;

        public OutputViewModel(OutputType outputType, ITransducerManager transducerManager, IExternalPowerMonitor externalPowerMonitor)
        {
            m_outputType = outputType;
            m_transducerManager = transducerManager;
            m_externalPowerMonitor = externalPowerMonitor;
            // Captured once; when the manager has no map the output starts as unavailable and
            // MappedTransducer always returns null.
            m_outputMap = m_transducerManager.OutputMap;
            UpdateIconName();
            if (m_outputMap != null)
            {
                m_outputMap.PropertyChanged += OnOutputMapPropertyChanged;
            }
            else
            {
                m_isAvailable = false;
            }

            // The power check runs after the map check and sets IsAvailable again, so a powered
            // output with no map ends up available.
            if (outputType.NeedsPower())
            {
                if (m_externalPowerMonitor != null)
                {
                    m_externalPowerMonitor.PropertyChanged += OnExternalPowerMonitorPropertyChanged;
                    // Enables the power monitor before reading IsPowered; each output whose type
                    // needs power subscribes to the same monitor on its own.
                    m_externalPowerMonitor.IsEnabled = true;
                    IsAvailable = m_externalPowerMonitor.IsPowered;
                }
                else
                {
                    IsAvailable = false;
                }
            }
        }

        private void OnOutputMapPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            // Only notices naming the OutputMap property trigger a refresh; other property changes
            // of the map are ignored.
            if (agrs.PropertyName == nameof(ITransducerOutputMap.OutputMap))
            {
                UpdateIconName();
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(Transducer));
                OnPropertyChanged(nameof(ToolTip));
            }
        }

        private void OnExternalPowerMonitorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Re-reads IsPowered on any property change of the monitor, whichever property the
            // notice names.
            IsAvailable = m_externalPowerMonitor.IsPowered;
        }

        /// <summary>
        /// Picks the icon: HelpIcon with no mapped transducer; for IsFF outputs, SpeakerAmpIcon if
        /// the type needs power and SpeakerIcon otherwise, whatever the transducer; otherwise by
        /// transducer type, e.g. an AC transducer with SubType WithTip gives InsertIcon and any
        /// other AC transducer gives TransducerIcon.
        /// </summary>
        private void UpdateIconName()
        {
            if (MappedTransducer == null)
            {
                IconName = "HelpIcon";
                return;
            }

            if (m_outputType.IsFF())
            {
                if (m_outputType.NeedsPower()) IconName="SpeakerAmpIcon";
                else IconName = "SpeakerIcon";
            }
            else switch (MappedTransducer.Type)
            {
                case TransducerType.AC:
                    if (MappedTransducer.SubType == TransducerSubType.WithTip) IconName = "InsertIcon";
                    else IconName = "TransducerIcon";
                    break;
                case TransducerType.Bone:
                    IconName = "BoneIcon";
                    break;
                default:
                    IconName = "HelpIcon";
                    break;
            }
        }

        /// <summary>
        /// The output type
        /// </summary>
        public OutputType OutputType
        {
            get { return m_outputType; }
        }

        /// <summary>
        /// Currently selected transducer, null if not available
        /// </summary>
        public ITransducer Transducer
        {
            get
            {
                // Falls back to GetTransducer() when the output map has no entry for this output
                // type, so the result can be non-null while MappedTransducer is null.
                return MappedTransducer ?? GetTransducer();
            }
        } 

        private ITransducer MappedTransducer
        {
            get
            {
                // Looked up on every access with nothing cached; null when there is no map or no
                // entry for this output type.
                if (m_outputMap == null || !m_outputMap.OutputMap.TryGetValue(m_outputType, out var transducer)) return null;
                return transducer;
            }
        }

        /// <summary>
        /// Display name
        /// </summary>
        public string Name
        {
            // Name and LongName prefer the mapped transducer's names and fall back to the output
            // type's localized text; they check only MappedTransducer, not the GetTransducer
            // fallback.
            get { return MappedTransducer != null ? MappedTransducer.ShortLocalName : m_outputType.ShortLocalizedString(); }
        }

        /// <summary>
        /// Display name
        /// </summary>
        public string LongName
        {
            get { return MappedTransducer != null ? MappedTransducer.LocalName : m_outputType.LocalizedString(); }
        }

        /// <summary>
        /// Tootltip to descrive the device
        /// </summary>
        public string ToolTip
        {
            // Always the output type's text, even when a transducer is mapped.
            get { return m_outputType.LocalizedString(); }
        }

        /// <summary>
        /// Icon to display for the device
        /// </summary>
        public string IconName
        {
            get { return m_iconName; }
            private set
            {
                // Icon is derived from the name, so its notice is raised only when the name
                // actually changes.
                if (SetProperty(value, ref m_iconName))
                {
                    OnPropertyChanged(nameof(Icon));
                }
            }
        }

        /// <summary>
        /// Icon to display for the device
        /// </summary>
        public UIElement Icon
        {
            // Built anew from the icon name on each read.
            get { return IconFromNameConverter.GetIcon(m_iconName); } 
        }

        /// <summary>
        /// Oouput availability
        /// </summary>
        public bool IsAvailable
        {
            get { return m_isAvailable; }
            set
            {
                if (SetProperty(value, ref m_isAvailable))
                {
                    // IsEnabled depends on availability, so its notice is raised as well.
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        /// <summary>
        /// Oouput is enabled, must be available to be enabled
        /// </summary>
        public bool IsEnabled
        {
            // Example: an output enabled by the user but unpowered reads false, and once power
            // returns it reads true again with no user action, because m_isEnabled is kept.
            get { return m_isEnabled && m_isAvailable; }
            set { SetProperty(value, ref m_isEnabled); }
        }

        /// <summary>
        /// Creates a TransducerData for the current output if the transducer is available.
        /// </summary>
        /// <param name="earside">Ear side for the given signal</param>
        public TransducerData CreateTransducerData(Earside earside)
        {
            // Transducer is evaluated on each access here; the result is null when neither the map
            // nor the fallback supplies a transducer.
            if (Transducer == null) return null;
            return new TransducerData(Transducer, earside);
        }

        /// <summary>
        /// Create voutput channel information for the viewmodel
        /// </summary>
        public IOutputChannel CreateOutputChannel(Earside earside)
        {
            // Unlike CreateTransducerData, this does not check for a null transducer and passes
            // the value on as it is.
            return new OutputChannel(m_outputType, Transducer, earside);
        }
    }
}
