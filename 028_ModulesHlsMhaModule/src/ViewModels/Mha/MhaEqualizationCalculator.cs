/*
 * Keeps one ear's MHA equalizer in step with an editable gain curve. Setting GainCurveViewModel
 * subscribes to the curve's point collection and to every point's property changes. Any change
 * converts the points to GainPoint values and passes them to an EqualizationCalculator in MHA
 * mode. The calculator's divisor follows the simulation mode in MhaSettings, and the equalizer is
 * pushed once at construction, before any curve is attached.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

using Common.Config.TestSettings.Simulators.Mha;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

using Seldavex.MvvmTools.Collections;


namespace Modules.HlsMhaModule.ViewModels.Mha
{
    public class MhaEqualizationCalculator
    {
        private readonly EqualizationCalculator m_calculator;

        private MhaGainCurveViewModel m_gainCurveViewModel;
        /// <summary>
        /// This is non-null exactly while a gain curve view model is attached. It is disposed when
        /// the curve is replaced.
        /// </summary>
        private CollectionElementPropertyObserver<MhaGainPoint>? m_collectionElementObserver;

        private readonly MhaSettings m_mhaSettings;

        public MhaEqualizationCalculator(IPlaybackControl playbackControl, Earside earside, MhaSettings mhaSettings)
        {
            m_mhaSettings = mhaSettings;
            // The divisor follows SimulationMode for as long as these settings raise events to
            // this instance.
            m_mhaSettings.PropertyChanged += OnMhaSettingsPropertyChanged;
            m_calculator = new EqualizationCalculator(EqMode.Mha, playbackControl, earside) { Divisor = m_mhaSettings.SimulationMode.MhaDivisor() };
            m_calculator.SetEqualizer();
        }

        /// <summary>
        /// Reapplies the equalizer without recomputing it from the points.
        /// </summary>
        public void Update() => m_calculator.SetEqualizer();

        private void OnMhaSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only SimulationMode matters here; other setting changes are ignored.
                case nameof(MhaSettings.SimulationMode):
                    m_calculator.Divisor = m_mhaSettings.SimulationMode.MhaDivisor();
                    break;
            }
        }

        public MhaGainCurveViewModel GainCurveViewModel
        {
            get => m_gainCurveViewModel;
            set
            {
                // Reassigning the same curve keeps the current subscriptions and skips
                // recalculation.
                if (m_gainCurveViewModel == value)
                {
                    return;
                }

                // The old curve's handlers are detached before the new curve's are attached, so no
                // point is observed twice.
                if (m_gainCurveViewModel != null)
                {
                    m_gainCurveViewModel.Points.CollectionChanged -= OnGainPointsCollectionChanged;
                    m_collectionElementObserver.Dispose();
                    m_collectionElementObserver = null;
                }

                m_gainCurveViewModel = value;

                if (m_gainCurveViewModel != null)
                {
                    m_gainCurveViewModel.Points.CollectionChanged += OnGainPointsCollectionChanged;
                    m_collectionElementObserver = new CollectionElementPropertyObserver<MhaGainPoint>(m_gainCurveViewModel.Points, OnCollectionElementChanged);
                }

                // This also runs when the curve is set to null, which ends up as Calculate(null).
                CalculateEqualizer();
            }
        }

        public bool IsSimulating
        {
            get => m_calculator.IsSimulating;
            set => m_calculator.IsSimulating = value;
        }


        private void OnGainPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            CalculateEqualizer();
        }

        private void OnCollectionElementChanged(object? sender, PropertyChangedEventArgs args)
        {
            CalculateEqualizer();
        }

        private void CalculateEqualizer()
        {
            // A missing or empty point list is passed as null, not as an empty array.
            if (m_gainCurveViewModel?.Points == null || m_gainCurveViewModel.Points.Count == 0)
            {
                m_calculator.Calculate(null);
                return;
            }

            // Points keep their collection order. For example, (500 Hz, 10) and (1000 Hz, 20)
            // become two GainPoints in that order.
            m_calculator.Calculate(m_gainCurveViewModel?.Points
                                                       ?.Select(p => new GainPoint(p.Frequency, p.Gain))
                                                       .ToArray());
        }
    }
}
