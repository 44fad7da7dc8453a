/*
 * Builds the list of outputs a signal can be played on and tracks which one is selected. Output
 * types flow from an observable collection through a filter for exclusions and, when hardware is
 * present, the audiometer's outputs. A converter then wraps each type in an OutputViewModel, and
 * the result is sorted by output type to give the list the UI binds to. The selection starts at
 * the first entry and moves back to the first entry when the selected one is removed or raises an
 * IsEnabled notice. Earlier selections are remembered as LastOutputType and LastAcOutputType, and
 * Dispose releases the observer of element changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.Config.Settings;
using Common.Config.TestSettings.Aud.Common;
using Common.Data.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Cores.Core.Aud;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Filter;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Modules.AudModule.ViewModels.Common
{

    /// <summary>
    /// View model representing an output selector to be able to play a signal
    /// </summary>
    public class OutputsViewModel : PropertyChangeHelper, IDisposable
    {
        /// <summary>
        /// Audiometer hardware
        /// </summary>
        private readonly IHardware m_hardware;
        /// <summary>
        /// Transducer manager for the core
        /// </summary>
        private readonly ITransducerManager m_transducerManager;
        /// <summary>
        /// Audiometer general view model
        /// </summary>
        private readonly BaseAudViewModel m_audViewModel;
        /// <summary>
        /// List of available output types
        /// </summary>
        private readonly IObservableCollection<OutputType> m_availableOutputTypes;
        /// <summary>
        /// All available outputs
        /// </summary>
        private readonly IObservableCollection<OutputViewModel> m_availableOutputs;
        /// <summary>
        /// Currently selected output
        /// </summary>
        private OutputViewModel m_selectedOutputViewModel;
        /// <summary>
        /// Observer for viewModel receiving available output messages
        /// </summary>
        private CollectionElementPropertyObserver<OutputViewModel> m_outputsCollectionElementPropertyObserver;
        /// <summary>
        /// Optional; when null, the setup command does nothing.
        /// </summary>
        private readonly TransducerSettings m_transducerSettings;
        /// <summary>
        /// Output type selected before the current one, recorded each time the selection moves away
        /// from a non-null entry.
        /// </summary>
        private OutputType m_lastOutputType;
        /// <summary>
        /// Most recently selected IsAC output type, kept while non-AC outputs are selected
        /// afterwards.
        /// </summary>
        private OutputType m_lastAcOutputType;

        /// <summary>
        /// Shared start of construction; the transducer manager is resolved from the service
        /// provider's IAudCore, so that service must be registered first.
        /// </summary>
        private OutputsViewModel(BaseAudViewModel audViewModel, TransducerSettings transducerSettings = null)
        {
            m_hardware = audViewModel.Hardware;
            m_audViewModel = audViewModel;
            m_transducerSettings = transducerSettings;
            m_transducerManager = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;
        }

        /// <summary>
        /// Create an output list viemodel
        /// </summary>
        /// <param name="outputTypes">Output types available</param>
        /// <param name="audViewModel">Audiometer viewmodel</param>
        /// <param name="transducerSettings">The transducer related to this output collection</param>
        /// <param name="excludedOutputs">Output types to be excluded from the list</param>
        public OutputsViewModel(IObservableCollection<OutputType> outputTypes, BaseAudViewModel audViewModel, TransducerSettings transducerSettings = null, ICollection<OutputType> excludedOutputs = null)
            :this(audViewModel,transducerSettings)
        {
            m_availableOutputTypes = outputTypes;

            // Null when there is no hardware, in which case each OutputViewModel whose type needs
            // power reports itself unavailable.
            var externalPowerMonitor = m_hardware?.Device.GetInterface<IExternalPowerMonitor>();
            // The filter keeps a type only if it is not excluded and, when hardware is present, is
            // listed in the audiometer's outputs; without hardware every non-excluded type passes.
            var outputTypesViewModelConverter = new ConverterObservableCollection<OutputType, OutputViewModel>(
                new FilteredObservableCollection<OutputType>(m_availableOutputTypes, 
                    o => (excludedOutputs == null  || !excludedOutputs.Contains(o)) && (m_hardware == null || m_audViewModel.Audiometer.Outputs.Contains(o))),
                output => new OutputViewModel(output, m_transducerManager, externalPowerMonitor), false);
            // Ordering uses OutputType's CompareTo, so the list follows the enum's values rather
            // than insertion order.
            m_availableOutputs = new SortedObservableCollection<OutputViewModel>(outputTypesViewModelConverter, (o1, o2) => o1.OutputType.CompareTo(o2.OutputType));
            // When the filter leaves nothing, one type is chosen: the audiometer's first output,
            // or P_EarPhoneRight without one. It is removed from the exclusions and added to the
            // source collection so it can pass the filter; both of these collections are the
            // caller's own.
            if(m_availableOutputs.Count == 0)
            {
                OutputType outputType;
                if (m_audViewModel.Audiometer?.Outputs != null) outputType = m_audViewModel.Audiometer.Outputs.First();
                else outputType = OutputType.P_EarPhoneRight;
                excludedOutputs?.Remove(outputType);
                m_availableOutputTypes.Add(outputType);
            }
            // Hooked up only once the list is filled; the handler reacts only to removals that
            // include the selected entry.
            m_availableOutputs.CollectionChanged += OnAvailableOutputsCollectionChanged;

            // Assigned to the field rather than the property, so the initial selection causes no
            // CheckCalibration call and no change notice.
            m_selectedOutputViewModel = m_availableOutputs.FirstOrDefault();
            if (m_selectedOutputViewModel != null)
            {
                m_selectedOutputViewModel.PropertyChanged += OnSelectedOutputViewModelPropertyChanged;
            }

            // Forwards element property changes to OnOutputViewModelChanged; Dispose releases it.
            m_outputsCollectionElementPropertyObserver = new CollectionElementPropertyObserver<OutputViewModel>(
                m_availableOutputs, OnOutputViewModelChanged);

            // Example: if the selected first entry IsAC, its type is used; otherwise the type of
            // the first entry that is not IsBC, or None if there is no such entry. Both remembered
            // values start from this.
            m_lastAcOutputType = OutputType.IsAC() ? OutputType : AvailableOutputs.FirstOrDefault(n =>!n.OutputType.IsBC())?.OutputType ?? OutputType.None;
            m_lastOutputType = m_lastAcOutputType;

            // Opens setup for the transducer settings given at construction; with none, the
            // command does nothing.
            OutputSetupCommand = new ManualCommand(() =>
            {
                if (m_transducerSettings != null)
                    m_audViewModel.ShowSetup(m_transducerSettings);
            });
        }

        /// <summary>
        /// Uses the settings' UsedOutputs as the source, so any fallback type added by the main
        /// constructor goes into that collection.
        /// </summary>
        public OutputsViewModel(TransducerSettings transducerSettings, BaseAudViewModel audViewModel, ICollection<OutputType> excludedOutputs = null)
            :this(transducerSettings.UsedOutputs, audViewModel, transducerSettings, excludedOutputs)
        {
        }

        public OutputType LastOutputType
        {
            get { return m_lastOutputType; }
        }

        public OutputType LastAcOutputType
        {
            get { return m_lastAcOutputType; }
        }

        /// <summary>
        /// List of available outputTypes
        /// </summary>
        public IObservableCollection<OutputType> AvailableOutputTypes
        {
            get { return m_availableOutputTypes; }
        }

        /// <summary>
        /// List of available outputs
        /// </summary>
        public IObservableCollection<OutputViewModel> AvailableOutputs
        {
            get { return m_availableOutputs; }
        }

        /// <summary>
        /// Currently selected output type
        /// </summary>
        public OutputType OutputType
        {
            get { return m_selectedOutputViewModel?.OutputType ?? OutputType.None; }
        }

        /// <summary>
        /// Row currently selected output is monophonic
        /// </summary>
        public bool IsOutputMonophonic
        {
            // False when nothing is selected.
            get { return m_selectedOutputViewModel?.OutputType.IsMonophonic() == true; }
        }
        /// <summary>
        /// Currently selected transducer
        /// </summary>
        public ITransducer Transducer  => SelectedOutputViewModel?.Transducer;

        /// <summary>
        /// Creates a TransducerData for the current output if the transducer is available.
        /// </summary>
        /// <param name="earside">Ear side for the given signal</param>
        public TransducerData CreateTransducerData(Earside earside)
        {
            // Null when nothing is selected or the selected output has no transducer.
            if (Transducer == null) return null;
            return new TransducerData(Transducer, earside);
        }

        /// <summary>
        /// Create an output channel information
        /// </summary>
        /// <param name="earside"></param>
        /// <returns></returns>
        public IOutputChannel CreateOutputChannel(Earside earside)
        {
            // Null when nothing is selected.
            return m_selectedOutputViewModel?.CreateOutputChannel(earside) ?? null;
        } 

        /// <summary>
        /// Selected output vie model
        /// </summary>
        public OutputViewModel SelectedOutputViewModel
        {
            get { return m_selectedOutputViewModel; }
            set
            {
                // Selecting the same entry again returns early, with no notices.
                if (m_selectedOutputViewModel == value) return;
                if (m_selectedOutputViewModel != null)
                {
                    // Recorded before the field changes, so OutputType still returns the outgoing
                    // type; m_lastAcOutputType is updated only for IsAC types.
                    m_lastOutputType = OutputType;
                    if (m_lastOutputType.IsAC()) m_lastAcOutputType = m_lastOutputType;
                    // Only the selected entry's notices are followed, so the outgoing one is
                    // unhooked.
                    m_selectedOutputViewModel.PropertyChanged -= OnSelectedOutputViewModelPropertyChanged;
                }
                m_selectedOutputViewModel = value;
                if (m_selectedOutputViewModel != null)
                {
                    // Calibration is checked for the new entry's transducer each time an entry is
                    // selected through this property.
                    m_audViewModel?.CheckCalibration(m_selectedOutputViewModel.Transducer);
                    m_selectedOutputViewModel.PropertyChanged += OnSelectedOutputViewModelPropertyChanged;
                }

                // OutputType and IsOutputMonophonic derive from the selection, so they are
                // notified together with it.
                OnPropertyChanged(nameof(SelectedOutputViewModel));
                OnPropertyChanged(nameof(OutputType));
                OnPropertyChanged(nameof(IsOutputMonophonic));
            }
        }

        private void OnOutputViewModelChanged(object sender, PropertyChangedEventArgs args)
        {
            // An IsEnabled notice from the selected entry resets the selection to the first entry
            // in sorted order.
            if (args.PropertyName == nameof(OutputViewModel.IsEnabled) && sender == m_selectedOutputViewModel)
            {
                SelectedOutputViewModel = m_availableOutputs.FirstOrDefault();
            }
        }

        private void OnAvailableOutputsCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Only removals are handled; if the removed items include the selection, the first
            // remaining entry is chosen, or null when the list is empty.
            if (notifyCollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Remove && notifyCollectionChangedEventArgs.OldItems.Contains(m_selectedOutputViewModel))
            {
                SelectedOutputViewModel = m_availableOutputs.FirstOrDefault();
            }
        }

        private void OnSelectedOutputViewModelPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            // A transducer change on the selected output is reported as a change of
            // SelectedOutputViewModel, so bindings through it re-read.
            if (agrs.PropertyName == nameof(OutputViewModel.Transducer))
            {
                OnPropertyChanged(nameof(SelectedOutputViewModel));
            }
        }

        /// <summary>
        /// Releasing the observer
        /// </summary>
        public void Dispose()
        {
            // Once the observer is released and cleared, later calls do nothing.
            if (m_outputsCollectionElementPropertyObserver != null)
            {
                m_outputsCollectionElementPropertyObserver.Dispose();
                m_outputsCollectionElementPropertyObserver = null;
            }
        }

        /// <summary>
        /// Output setup command
        /// </summary>
        public ICommand OutputSetupCommand { get; set; }
    }
}
