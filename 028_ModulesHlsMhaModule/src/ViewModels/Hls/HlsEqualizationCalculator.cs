using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

using Common.Config.TestSettings.Simulators.Hls;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

using Seldavex.MvvmTools.Collections;

namespace Modules.HlsMhaModule.ViewModels.Hls
{
    /// <summary>
    /// Keeps one ear's equalizer in step with the simulated hearing loss: the levels of an
    /// audiogram curve, followed as its points are set, moved or deleted.
    /// </summary>
    internal class HlsEqualizationCalculator
    {
        private readonly EqualizationCalculator m_calculator;

        private AudiometryCurveData m_audiometryCurveData;
        private CollectionElementPropertyObserver<AudiometryDataPoint> m_collectionElementObserver;

        public HlsEqualizationCalculator(IPlaybackControl playbackControl, Earside earside, HlsSettings hlsSettings)
        {
            m_calculator = new EqualizationCalculator(EqMode.Hls, playbackControl, earside);
            m_calculator.SetEqualizer();
        }

        /// <summary>
        /// Re-applies the current equalizer without recalculating it from the curve.
        /// </summary>
        public void Update() => m_calculator.SetEqualizer();

        public bool IsSimulating
        {
            get => m_calculator.IsSimulating;
            set => m_calculator.IsSimulating = value;
        }

        public AudiometryCurveData AudiometryCurveData
        {
            get => m_audiometryCurveData;
            set
            {
                if (m_audiometryCurveData == value)
                {
                    return;
                }

                if (m_audiometryCurveData != null)
                {
                    m_audiometryCurveData.CollectionChanged -= OnCurveCollectionChanged;
                    m_collectionElementObserver.Dispose();
                    m_collectionElementObserver = null;
                }

                m_audiometryCurveData = value;

                if (m_audiometryCurveData != null)
                {
                    m_audiometryCurveData.CollectionChanged += OnCurveCollectionChanged;
                    m_collectionElementObserver = new CollectionElementPropertyObserver<AudiometryDataPoint>(m_audiometryCurveData, OnCurvePointChanged);
                }

                CalculateEqualizer();
            }
        }

        private void OnCurveCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            CalculateEqualizer();
        }

        private void OnCurvePointChanged(object sender, PropertyChangedEventArgs args)
        {
            CalculateEqualizer();
        }

        /// <summary>
        /// Only the points with a level that stands for the hearing count; without any the ear is flat.
        /// </summary>
        private void CalculateEqualizer()
        {
            m_calculator.Calculate(m_audiometryCurveData?.Where(p => p.Status.CanUseForFitting())
                                                        .Select(p => new GainPoint(p.Frequency, p.Level))
                                                        .ToArray());
        }
    }
}
