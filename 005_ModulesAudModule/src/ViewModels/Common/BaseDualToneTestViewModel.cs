    /*
     * Sets up dual-tone tests that offer only the AC1 and BC outputs and play the two tones on
     * fixed sides: the signal channel goes to the left output and the masking channel to the right
     * one. The outputs view-model is built once, preselecting the configured default output type
     * or else the first available output. On an output change, playback stops and the frequency is
     * moved onto the new transducer's calibrated list before both channels are rerouted. Earside
     * changes trigger nothing, so the base class's high-frequency check is skipped here.
     */
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;

    using Seldavex.MvvmTools.Collections;
    using Common.Config.TestSettings;
    using Common.Interfaces.Core.Aud;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Enums;
    using Common.Interfaces.ModuleInterface;

    using Seldavex.MvvmTools.Commands;


namespace Modules.AudModule.ViewModels.Common
{
    /// <summary>
    /// Base class for pure tone tests with two tones.
    /// </summary>
    internal abstract class BaseDualToneTestViewModel : BaseToneTestViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseDualToneTestViewModel" /> class.
        /// </summary>
        /// <param name="testId">the test-id</param>
        /// <param name="moduleController">the module-controller</param>
        /// <param name="audViewModel"> the AUD-specific view-model</param>
        [ExcludeFromCodeCoverage]
        public BaseDualToneTestViewModel(TestId testId, IModuleController moduleController, AudViewModel audViewModel) : base(testId, moduleController, audViewModel)
        {
        }

        /// <inheritdoc />
        protected override void SetOutputsViewModel()
        {
            // The outputs view-model is only built on the first call, so later calls keep the
            // existing outputs and selection.
            if (m_outputsViewModel == null)
            {
                var availableOutputs = new ObservableCollection<OutputType>();
                availableOutputs.Add(OutputType.AC1);
                availableOutputs.Add(OutputType.BC);

                OutputsViewModel = new OutputsViewModel(availableOutputs, m_audViewModel, m_audSettings.GeneralAudSettings.TransducerSettings);

                // default ist der aktuell gewünschte oder im Config-File konfigurierte Wert
                OutputsViewModel.SelectedOutputViewModel = OutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == AudiometryGeneralSettings.DefaultOutputType) ??
                                                           OutputsViewModel.AvailableOutputs.FirstOrDefault();
            }
        }

        /// <inheritdoc />
        protected override void OnOutputTypeChanged(OutputType type)
        {
            Stop();

            var frequencies = OutputsViewModel?.SelectedOutputViewModel?.Transducer?.Calibration?.GetCalibratedFrequencies(Earside, m_signalType);
            if (frequencies != null && !frequencies.Contains(m_frequency))
            {
                // FirstOrDefault yields 0 when no calibrated frequency is higher, so the highest
                // one is used instead. Example: with 250, 500, 1000, 2000, 4000 and 8000
                // calibrated, 1500 becomes 2000 and 10000 becomes 8000.
                var next = frequencies.FirstOrDefault(f => f > m_frequency);
                if (next == default(int))
                {
                    next = frequencies.LastOrDefault();
                }

                Frequency = next;
            }

            // Unlike the base class, which routes the signal channel to the test earside, both
            // channels are pinned to fixed sides here, whatever the earside.
            SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Left);
            MaskingChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Right);

            this.OnPropertyChanged(nameof(Transducer));
        }

        /// <inheritdoc />
        protected override void OnEarsideChanged()
        {
        }
    }
}
