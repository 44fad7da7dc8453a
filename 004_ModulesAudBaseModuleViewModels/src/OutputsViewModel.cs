/*
 * Builds the list of selectable audiometer outputs and tracks which one is selected.
 * OutputsViewModel wraps a caller-supplied collection of output types in a filtered, converted and
 * sorted chain that yields one OutputViewModel per allowed type. Its selection falls back to the
 * first item when the selected one is removed or its enabled state changes. Each OutputViewModel
 * resolves its transducer, names and icon from the transducer manager's output map, and follows a
 * hardware power monitor for availability. The selection feeds CreateTransducerData and
 * CreateOutputChannel, and the previous selection is remembered as LastOutputType and, for
 * air-conduction outputs, LastAcOutputType.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config.TestSettings.Aud.Common;
using Common.Data.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.Core.Aud;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudBaseModule.ViewModels
{
    public class OutputsViewModel : PropertyChangeHelper, IDisposable
    {
        private readonly IHardware m_hardware;
        private readonly ITransducerManager m_transducerManager;
        private readonly BaseAudViewModel m_audViewModel;
        private readonly IObservableCollection<OutputType> m_availableOutputTypes;
        private readonly IObservableCollection<OutputViewModel> m_availableOutputs;
        private OutputViewModel m_selectedOutputViewModel;
        private CollectionElementPropertyObserver<OutputViewModel> m_outputsCollectionElementPropertyObserver;
        private readonly TransducerSettings m_transducerSettings;
        private OutputType m_lastOutputType;
        private OutputType m_lastAcOutputType;

        private OutputsViewModel(BaseAudViewModel audViewModel, TransducerSettings transducerSettings = null)
        {
            m_hardware = audViewModel.Hardware;
            m_audViewModel = audViewModel;
            m_transducerSettings = transducerSettings;
            // The transducer manager comes from the service provider's IAudCore, not from the
            // audiometry view model.
            m_transducerManager = Seldavex.MvvmTools.Services.SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;
        }

        public OutputsViewModel(IObservableCollection<OutputType> outputTypes, BaseAudViewModel audViewModel, TransducerSettings transducerSettings = null, ICollection<OutputType> excludedOutputs = null, ICollection<OutputType> includedOutputs = null)
            : this(audViewModel, transducerSettings)
        {
            // The caller's collection itself is kept, so the headset removal and fallback addition
            // below change that same collection.
            m_availableOutputTypes = outputTypes;

            // Remove headset if soft calibration is denied
            if (m_hardware.Device.GetInterface<global::Common.Interfaces.Core.Common.IFeatureControl>()
                    ?.IsDenied(global::Common.Interfaces.Core.Common.AudFeature.SoftCalibration) == true)
            {
                m_availableOutputTypes.Remove(OutputType.ADLHeadset);
            }

            var hardwarePowerMonitor = m_hardware.Device.GetInterface<IHardwarePowerMonitor>();

            // A type passes the filter when it is not in excludedOutputs, is in includedOutputs if
            // that list is given, and is one of the audiometer's outputs. Passing types become
            // OutputViewModels that share one power monitor, sorted by OutputType value so the
            // lowest enum value comes first.
            m_availableOutputs = new SortedObservableCollection<OutputViewModel>(
                new ConverterObservableCollection<OutputType, OutputViewModel>(
                new FilteredObservableCollection<OutputType>(
                    m_availableOutputTypes,
                    // ReSharper disable once ImplicitlyCapturedClosure
                    o => (excludedOutputs == null || !excludedOutputs.Contains(o)) && (includedOutputs == null || includedOutputs.Contains(o)) && (m_hardware == null || m_audViewModel.Audiometer.Outputs.Contains(o))),
                output => new OutputViewModel(output, m_transducerManager, hardwarePowerMonitor)), (o1, o2) => o1.OutputType.CompareTo(o2.OutputType));

            // If the filter leaves nothing, the audiometer's first output is taken off the
            // exclusion list and added to the source types. ADLPhone is used instead when
            // Audiometer or its Outputs is null.
            if (m_availableOutputs.Count == 0)
            {
                var o = m_audViewModel.Audiometer?.Outputs?.First() ?? OutputType.ADLPhone;
                excludedOutputs?.Remove(o);
                m_availableOutputTypes.Add(o);
            }

            // The handler is attached after the fallback addition, and the initial selection is
            // set on the field. Neither step therefore runs the selection logic or
            // CheckCalibration during construction.
            m_availableOutputs.CollectionChanged += OnAvailableOutputsCollectionChanged;
            m_selectedOutputViewModel = m_availableOutputs.FirstOrDefault();
            if (m_selectedOutputViewModel != null)
            {
                m_selectedOutputViewModel.PropertyChanged += OnSelectedOutputViewModelPropertyChanged;
            }
            // Calls OnOutputViewModelChanged for property changes of every element in
            // AvailableOutputs; released in Dispose.
            m_outputsCollectionElementPropertyObserver = new CollectionElementPropertyObserver<OutputViewModel>(m_availableOutputs, OnOutputViewModelChanged);
            // Example: if the first item is a bone-conduction output, both remembered types become
            // the first output that is not BC; with no such output they become None.
            m_lastOutputType = m_lastAcOutputType = (OutputType.TransducerType().IsAC() ? OutputType : m_availableOutputs.FirstOrDefault(n => !n.OutputType.IsBC())?.OutputType) ?? OutputType.None;

            OutputSetupCommand = new ManualCommand(() =>
            {
                // Does nothing when the view model was built without transducer settings.
                if (m_transducerSettings != null) m_audViewModel.ShowSetup(m_transducerSettings);
            });
        }

        public OutputsViewModel(TransducerSettings transducerSettings, BaseAudViewModel audViewModel, ICollection<OutputType> excludedOutputs = null) 
        : this(transducerSettings.UsedOutputs, audViewModel, transducerSettings, excludedOutputs) {}

        public OutputType LastOutputType => m_lastOutputType;
        public OutputType LastAcOutputType => m_lastAcOutputType;
        public IObservableCollection<OutputType> AvailableOutputTypes => m_availableOutputTypes;
        public IObservableCollection<OutputViewModel> AvailableOutputs => m_availableOutputs;
        public OutputType OutputType => m_selectedOutputViewModel?.OutputType ?? OutputType.None;
        public bool IsOutputMonophonic => m_selectedOutputViewModel?.OutputType.IsMonophonic() ?? false;
        public ITransducer Transducer => SelectedOutputViewModel?.Transducer;

        public TransducerData CreateTransducerData(Earside earside)
        {
            if (Transducer == null) return null;
            return new TransducerData(Transducer, earside);
        }

        public IOutputChannel CreateOutputChannel(Earside earside)
        {
            // Returns null when nothing is selected.
            return m_selectedOutputViewModel?.CreateOutputChannel(earside) ?? null;
        }

        public OutputViewModel SelectedOutputViewModel
        {
            get
            {
                return m_selectedOutputViewModel;
            }
            set
            {
                if (m_selectedOutputViewModel == value) return;
                if (m_selectedOutputViewModel != null)
                {
                    // OutputType still reports the outgoing selection here, so LastOutputType gets
                    // the previous type. LastAcOutputType changes only when that type is air
                    // conduction.
                    m_lastOutputType = OutputType;
                    if (m_lastOutputType.TransducerType().IsAC()) m_lastAcOutputType = m_lastOutputType;
                    m_selectedOutputViewModel.PropertyChanged -= OnSelectedOutputViewModelPropertyChanged;
                }
                m_selectedOutputViewModel = value;
                if (m_selectedOutputViewModel != null)
                {
                    // A newly selected output has its transducer passed to CheckCalibration.
                    // Clearing the selection skips this and makes OutputType report None.
                    m_audViewModel?.CheckCalibration(m_selectedOutputViewModel.Transducer);
                    m_selectedOutputViewModel.PropertyChanged += OnSelectedOutputViewModelPropertyChanged;
                }
                OnPropertyChanged("SelectedOutputViewModel");
                OnPropertyChanged("OutputType");
                OnPropertyChanged("IsOutputMonophonic");
            }
        }

        private void OnOutputViewModelChanged(object sender, PropertyChangedEventArgs args)
        {
            // Any IsEnabled change of the selected item, on or off, moves the selection to the
            // first item. If that is the same item, the setter returns without notifying.
            if (args.PropertyName == nameof(OutputViewModel.IsEnabled) && sender == m_selectedOutputViewModel)
            {
                SelectedOutputViewModel = m_availableOutputs.FirstOrDefault();
            }
        }

        private void OnAvailableOutputsCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Only removals are checked. When the removed items include the selection, it moves to
            // the first remaining item, or to null if the list is empty.
            if (notifyCollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Remove && notifyCollectionChangedEventArgs.OldItems.Contains(m_selectedOutputViewModel))
            {
                SelectedOutputViewModel = m_availableOutputs.FirstOrDefault();
            }
        }

        private void OnSelectedOutputViewModelPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            if (agrs.PropertyName == nameof(OutputViewModel.Transducer))
            {
                // Re-raising SelectedOutputViewModel lets bindings that go through the selected
                // item pick up its new transducer.
                OnPropertyChanged("SelectedOutputViewModel");
            }
        }

        #region IDisposable

        public void Dispose()
        {
            // A second call finds the field null and does nothing.
            if (m_outputsCollectionElementPropertyObserver != null)
            {
                m_outputsCollectionElementPropertyObserver.Dispose();
                m_outputsCollectionElementPropertyObserver = null;
            }
        }

        #endregion 

        public ICommand OutputSetupCommand { get; set; }
    }

    public partial class OutputViewModel : PropertyChangeHelper
    {
        private readonly OutputType m_outputType;
        private readonly ITransducerManager m_transducerManager;
        private readonly IHardwarePowerMonitor m_hardwarePowerMonitor;
        private readonly ITransducerOutputMap m_outputMap;

        private string m_iconName;
        private bool m_isEnabled = true;
        private bool m_isAvailable = true;

        public OutputViewModel(OutputType outputType, ITransducerManager transducerManager, IHardwarePowerMonitor hardwarePowerMonitor)
        {
            m_outputType = outputType;
            m_transducerManager = transducerManager;
            m_hardwarePowerMonitor = hardwarePowerMonitor;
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

            // Availability follows the power monitor's powered state for this output when the
            // monitor is supported, and is otherwise set to true.
            if (m_hardwarePowerMonitor?.IsSupported == true)
            {
                IsAvailable = m_hardwarePowerMonitor.IsOutputPowered(outputType);
                m_hardwarePowerMonitor.PowerChanged += OnPowerChanged;
                // Every OutputViewModel created with the shared power monitor subscribes to it and
                // sets IsActive on it.
                m_hardwarePowerMonitor.IsActive = true;
            }
            else
            {
                IsAvailable = true;
            }
        }

        private void OnOutputMapPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            // Only a replaced OutputMap matters; the icon is recomputed and the values derived
            // from the map are re-raised.
            if (agrs.PropertyName == nameof(ITransducerOutputMap.OutputMap))
            {
                UpdateIconName();
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(Transducer));
                OnPropertyChanged(nameof(ToolTip));
            }
        }

        private void OnPowerChanged(IList<OutputType> changedOutputs)
        {
            // The list of changed outputs is ignored; each item re-queries its own output, and a
            // null monitor counts as powered.
            IsAvailable = m_hardwarePowerMonitor?.IsOutputPowered(m_outputType) ?? true;
        }

        [SuppressMessage("ReSharper", "ConvertSwitchStatementToSwitchExpression")]
        private void UpdateIconName()
        {
            // Order matters: an unmapped output shows HelpIcon even when it is free-field, and
            // free-field outputs get a speaker icon before the transducer type is checked.
            // Example: a mapped AC transducer of subtype Inserts gives InsertIcon, and any other
            // AC subtype gives TransducerIcon.
            if (MappedTransducer == null)
            {
                IconName = "HelpIcon";
                return;
            }
            if (m_outputType.IsFF())
            {
                IconName = m_outputType.IsPoweredFF() ? "SpeakerAmpIcon" : "SpeakerIcon";
                return;
            }
            switch (MappedTransducer.Type)
            {
                case TransducerType.AC:
                    IconName = MappedTransducer.SubType == TransducerSubType.Inserts ? "InsertIcon" : "TransducerIcon";
                    break;
                case TransducerType.Bone:
                    IconName = "BoneIcon";
                    break;
                default:
                    IconName = "HelpIcon";
                    break;
            }
        }

        public OutputType OutputType => m_outputType;
        /// <summary>
        /// Prefers the transducer mapped to this output type, and otherwise uses GetTransducer().
        /// </summary>
        public ITransducer Transducer => MappedTransducer ?? GetTransducer();
        private ITransducer MappedTransducer => m_outputMap != null && m_outputMap.OutputMap.TryGetValue(m_outputType, out var t) ? t : null;
        /// <summary>
        /// Without a mapped transducer, names come from converting the output type, with Name using
        /// the "short" parameter. ToolTip always uses the output type.
        /// </summary>
        public string Name => MappedTransducer?.ShortLocalName ?? m_outputType.Convert("short");
        public string LongName => MappedTransducer?.LocalName ?? m_outputType.Convert();
        public string ToolTip => m_outputType.Convert();

        #region Icon

        public string IconName
        {
            get { return m_iconName; }
            // Also raises Icon, since Icon is built from the name on every read.
            private set { if (SetProperty(value, ref m_iconName)) { OnPropertyChanged(nameof(Icon)); } }
        }

        public UIElement Icon => global::Common.Icons.IconFromNameConverter.GetIcon(m_iconName);

        #endregion

        /// <summary>
        /// Reads true only when the item is both enabled and available. The setter stores only the
        /// enabled flag, so setting true on an unpowered output still reads false.
        /// </summary>
        public bool IsEnabled { get { return m_isEnabled && m_isAvailable; } set { SetProperty(value, ref m_isEnabled); } }
        /// <summary>
        /// A change of availability also raises IsEnabled, which the parent watches to move the
        /// selection.
        /// </summary>
        public bool IsAvailable { get { return m_isAvailable; } set { if (SetProperty(value, ref m_isAvailable)) { OnPropertyChanged(nameof(IsEnabled)); } } }

        public TransducerData CreateTransducerData(Earside earside)
        {
            if (Transducer == null) return null;
            return new TransducerData(Transducer, earside);
        }

        public IOutputChannel CreateOutputChannel(Earside earside)
        {
            // Creates a new channel on every call, using whatever Transducer resolves to at that
            // moment.
            return new Cores.Core.Aud.OutputChannel(m_outputType, Transducer, earside);
        }
    }
}
