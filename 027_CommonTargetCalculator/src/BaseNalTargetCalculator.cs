/*
 * Keeps per-ear REUG and RECD measurements for NAL-style target calculators and turns them into
 * internal gain arrays that subclasses read when they build targets. SetReug and SetRecd store new
 * lists in two-slot arrays indexed by earside.Index() and ignore unchanged input. They then
 * rebuild the matching internal array through CalcReur or CalcRecd, and call UpdateTargets unless
 * IsSuppressed is set. When no usable measurement exists, the internal arrays fall back to the
 * abstract predictions each subclass supplies. Client, hearing-aid and settings changes rebuild
 * the arrays, and a property-change handler on the NAL settings follows the current settings until
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.TargetCalculator
{
    internal abstract class BaseNalTargetCalculator : BaseTargetCalculator, IDisposable
    {
        /// <summary>
        /// Two slots, one per ear as chosen by earside.Index(); a RECD list is stored together with
        /// its parameters so both are replaced at once.
        /// </summary>
        protected readonly RecdData[] m_recd = new RecdData[2];
        protected readonly IList<GainPoint>[] m_reug = new IList<GainPoint>[2];
        /// <summary>
        /// Gain-only arrays built from m_recd and m_reug by CalcRecd and CalcReur; a slot stays
        /// null only when neither the measurement nor the prediction yields data.
        /// </summary>
        protected readonly double[][] m_internalRecd = new double[2][];
        protected readonly double[][] m_internalReur = new double[2][];

        internal class RecdData
        {
            public IList<GainPoint> Recd;
            public IRecdParams Params;
        }

        protected static readonly int[] c_RequiredFrequencies = { 500, 1000, 2000, 4000 };

        protected static readonly int[] c_frequencies9 =
            { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        protected static readonly int[] c_frequencies19 =
        {
            125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300,
            8000
        };
        public BaseNalTargetCalculator(IList<FittingCurveType> supportedCurveTypes) : base(supportedCurveTypes)
        {
        }
        
        public override ISettings Settings {
            get => base.Settings;
            // The handler is removed before and added after base.Settings is assigned, so whatever
            // NAL settings FittingSettings exposes at each moment is detached and attached; the
            // handler passes the changed property name to OnSettingsChanged.
            set {
                if (Settings == value)
                    return;
                if (FittingSettings?.FittingNalSettings != null)
                {
                    FittingSettings.FittingNalSettings.PropertyChanged -= OnNalSettingsPropertyChanged;
                }

                base.Settings = value;
                if (FittingSettings?.FittingNalSettings != null)
                {
                    FittingSettings.FittingNalSettings.PropertyChanged += OnNalSettingsPropertyChanged;
                }
            }
        }

        public override bool SetReug(Earside earside, IList<GainPoint> reug, PredictionType predictionType = PredictionType.Undefined)
        {
            // A ref local, so assigning currentReug below writes straight into the array slot for
            // this ear.
            ref var currentReug = ref m_reug[earside.Index()];
            // With a prediction type, the passed list is ignored and replaced by the subclass
            // prediction.
            if (predictionType != PredictionType.Undefined)
                reug = CalcPredictedReur(predictionType);
            // Two nulls also match here, so clearing an already empty slot returns false without
            // recalculating.
            if (ReferenceEquals(currentReug, reug))
                return false;
            // Element-wise comparison using GainPoint's equality, so an equal copy in a new list
            // counts as no change.
            if (currentReug != null && reug != null && currentReug.SequenceEqual(reug))
                return false;

            currentReug = reug;
            // Only this ear's internal array is rebuilt; targets follow only when updates are not
            // suppressed.
            CalcReur(earside);
            if (!IsSuppressed)
            {
                UpdateTargets();
            }
            return true;
        }

        public override bool SetRecd(Earside earside, IList<GainPoint> recd,
            IRecdParams recdParams, PredictionType predictionType = PredictionType.Undefined)
        {
            ref var currentRecdData = ref m_recd[earside.Index()];
            if (predictionType != PredictionType.Undefined)
                recd = CalcPredictedRecd(earside, predictionType);
            // The same list instance, or an equal sequence below, counts as no change.
            if (ReferenceEquals(currentRecdData?.Recd, recd))
                return false;
            if (currentRecdData?.Recd != null && recd != null && currentRecdData.Recd.SequenceEqual(recd))
                return false;

            // A new wrapper replaces the slot; a call that changes only recdParams with an equal
            // RECD list returned false above and stores nothing.
            currentRecdData = new RecdData { Recd = recd, Params = recdParams };
            CalcRecd(earside);
            if (!IsSuppressed)
            {
                UpdateTargets();
            }
            return true;
        }

        protected virtual void CalcReur(Earside earside = Earside.Both)
        {
            // If binaural both left and right side need to be updated
            if (earside.IsLikeDualSide())
            {
                CalcReur(Earside.Left);
                CalcReur(Earside.Right);
                return;
            }

            var idx = earside.Index();
            // Cleared first so an old array never survives when the new input gives no points.
            m_internalReur[idx] = null;
            // Create internal REUR data from reug
            IList<(int frequency, double gain)> reurPoints = null;
            if (m_reug[idx] != null)
            {
                // When EnsureRequiredPoints returns null, the slot stays null and the prediction
                // below is used instead.
                reurPoints = EnsureRequiredPoints(
                    m_reug[idx].Select(p => (p.Frequency, p.Gain)).ToList(), c_frequencies19);

                if (reurPoints != null)
                    m_internalReur[idx] = reurPoints.Select(p => p.gain).ToArray();
            }
            // The fallback prediction takes no ear argument, so both ears get gains from the same
            // prediction call pattern.
            m_internalReur[idx] = m_internalReur[idx] ?? CalcPredictedReur()?.Select(p => p.Gain)?.ToArray();
        }

        protected virtual void CalcRecd(Earside earside = Earside.Both)
        {
            // If binaural both left and right side need to be updated
            if (earside.IsLikeDualSide())
            {
                CalcRecd(Earside.Left);
                CalcRecd(Earside.Right);
                return;
            }

            var idx = earside.Index();
            m_internalRecd[idx] = null;
            IList<(int frequency, double gain)> recdPoints = null;
            if (m_recd[idx]?.Recd != null)
            {
                recdPoints = EnsureRequiredPoints(
                    m_recd[idx].Recd.Select(p => (p.Frequency, p.Gain)).ToList(), c_frequencies19);

                if (recdPoints != null)
                    m_internalRecd[idx] = recdPoints.Select(p => p.gain).ToArray();
            }
            
            // Unlike REUR, the fallback RECD prediction is made per ear.
            m_internalRecd[idx] = m_internalRecd[idx] ?? CalcPredictedRecd(earside)?.Select(p => p.Gain)?.ToArray();
        }
        
        private void OnNalSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            OnSettingsChanged(args.PropertyName);
        }

        protected override void UpdateHearingAidSetting()
        {
            // There might only be used a different number of bands
            base.UpdateHearingAidSetting();
            // Both arrays are rebuilt for both ears after the base update, since the hearing-aid
            // setting may change what the calculations use.
            CalcReur();
            CalcRecd();
        }

        protected override void OnClientChanged()
        {
            // Arrays are rebuilt before the base handler runs, so anything it triggers sees data
            // for the new client.
            CalcRecd();
            CalcReur();
            base.OnClientChanged();
        }

        protected override void OnHearingAidSettingsChanged(string propertyName)
        {
            // Only RECD is recalculated here; REUR is left as is.
            CalcRecd();
            base.OnHearingAidSettingsChanged(propertyName);
        }

        protected int IndexToFrequency9(int idx) => c_frequencies9[idx];
        protected int IndexToFrequency19(int idx) => c_frequencies19[idx];
        /// <summary>
        /// Returns -1 when the frequency is not in the table, e.g. 1000 gives 2 here and 9 in the
        /// 19-point table, while 1100 gives -1.
        /// </summary>
        protected int FrequencyToIndex9(int freq) => Array.FindIndex(c_frequencies9, f => f == freq);
        protected int FrequencyToIndex19(int freq) => Array.FindIndex(c_frequencies19, f => f == freq);
        private int FrequencyToIndex(IList<GainPoint> points, int freq)
        {
            for (var i = 0; i < points.Count; i++)
            {
                if (points[i].Frequency == freq)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Subclasses supply the fallback curves; Client is the default prediction used by CalcReur
        /// and CalcRecd.
        /// </summary>
        protected abstract IList<GainPoint> CalcPredictedReur(PredictionType predictionType = PredictionType.Client);
        protected abstract IList<GainPoint> CalcPredictedRecd(Earside earside, PredictionType predictionType = PredictionType.Client);

        public override void Dispose()
        {
            // Detaches the settings handler so the settings object no longer calls into this
            // calculator, then lets the base dispose.
            if (FittingSettings?.FittingNalSettings != null)
            {
                FittingSettings.FittingNalSettings.PropertyChanged -= OnNalSettingsPropertyChanged;
            }
            base.Dispose();
        }
    }
}
