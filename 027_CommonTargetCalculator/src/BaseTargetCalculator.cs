/*
 * Shared plumbing for target calculators: holds fitting settings and an audiometry data set,
 * listens for property changes on the settings, their client and output sub-objects and each ear's
 * hearing aid settings, and routes relevant changes to UpdateTargets unless updates are
 * suppressed. Subclasses implement CalculateTarget and override UpdateTargets, using the protected
 * helpers to resample curves onto required frequencies by log interpolation, shift thresholds by
 * the interpolated gains of a second curve, and derive channel crossover frequencies. Suppress
 * calls nest through a counter, and releasing the last one can trigger a single recalculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Math;

namespace Common.TargetCalculator
{
    public abstract class BaseTargetCalculator : PropertyChangeHelper, ITargetCalculator
    {
        private FittingSettings m_settings;
        private IList<FittingCurveType>     m_supportedCurveTypes;
        private Exception                   m_lastException;
        protected AudiometryDataSet         m_dataSet;
        /// <summary>
        /// Nesting counter for Suppress; change handlers recalculate targets only while it is zero.
        /// </summary>
        private int m_suppressDepth = 0;

        public abstract TargetData CalculateTarget(Interfaces.Enums.Earside earside, FittingCurveType fittingCurveType, int inputLevel = 0);

        public virtual FittingPrescriptionType FittingType { get; protected set; }
        public virtual string Name => FittingType.Convert();
        /// <summary>
        /// Per-ear slots, index 0 and 1 converted with ToEarside, holding the hearing aid settings
        /// last handed to ReplaceProperty together with the change handler.
        /// </summary>
        private readonly HearingAidSettings[] m_hearingAidSettings = new HearingAidSettings[2];

        public BaseTargetCalculator(IList<FittingCurveType> supportedCurveTypes)
        {
            m_supportedCurveTypes = supportedCurveTypes;
        }

        public virtual IList<FittingModuleType> SupportedModules => null;
        public virtual bool ValidateModule(FittingModuleType moduleType) => true;
        public virtual string Version => null;

        public virtual ISettings Settings
        {
            get => m_settings;
            set
            {
                // Same instance: no handlers to rewire and no recalculation.
                if (m_settings == value)
                    return;

                // The sub-objects are dereferenced without null checks, so any non-null settings
                // object must provide both FittingClientSettings and FittingOutputSettings.
                if (m_settings != null)
                {
                    m_settings.PropertyChanged -= OnSettingsPropertyChanged;
                    m_settings.FittingClientSettings.PropertyChanged -= OnFittingClientSettingsPropertyChanged;
                    m_settings.FittingOutputSettings.PropertyChanged -= OnFittingOutputSettingsPropertyChanged;
                }

                // A non-null value that is not a FittingSettings throws InvalidCastException here,
                // after the old handlers were already removed.
                m_settings = (FittingSettings)value;

                if (m_settings != null)
                {
                    m_settings.PropertyChanged += OnSettingsPropertyChanged;
                    m_settings.FittingClientSettings.PropertyChanged += OnFittingClientSettingsPropertyChanged;
                    m_settings.FittingOutputSettings.PropertyChanged += OnFittingOutputSettingsPropertyChanged;
                }

                // Per-ear settings are refreshed before recalculating so UpdateTargets sees the
                // new ones.
                UpdateHearingAidSetting();

                if (!IsSuppressed)
                    UpdateTargets();
            }
        }

        public FittingSettings FittingSettings
        {
            get => m_settings;
            set => Settings = value;
        }

        protected HearingAidSettings GetHearingAidSettings(Interfaces.Enums.Earside earside) => FittingSettings?.GetHearingAidSettings(earside);

        public virtual IDataSet DataSet
        {
            get => m_dataSet;
            set
            {
                // Any value that is not an AudiometryDataSet becomes null and so clears the data
                // set.
                AudiometryDataSet dataSet = value as AudiometryDataSet;
                if (m_dataSet == dataSet)
                    return;

                m_dataSet = dataSet;
                // FittingTransducer can fall back to the audiograms' transducer, so its value may
                // change with the data set.
                OnPropertyChanged(nameof(FittingTransducer));
                if (!IsSuppressed)
                    UpdateTargets();
            }
        }

        public FittingTransducer FittingTransducer => GetFittingTransducer();

        /// <summary>
        /// Resolution order: an explicit output-settings transducer other than Undefined wins; then
        /// the left, else right, common audiogram's transducer mapped through ToFittingTransducer;
        /// then AutoFittingTransducer; else Undefined. Example: explicit Undefined, no left
        /// transducer, a right one that maps to a defined value gives that value even when
        /// AutoFittingTransducer is set.
        /// </summary>
        private FittingTransducer GetFittingTransducer()
        {
            FittingOutputSettings foSettings = FittingSettings?.FittingOutputSettings;
            if ((foSettings?.FittingTransducer ?? FittingTransducer.Undefined) != FittingTransducer.Undefined)
                return foSettings?.FittingTransducer ?? FittingTransducer.Undefined;

            if (m_dataSet != null)
            {
                ITransducer transducer =
                    GetCommonAudiogram(Interfaces.Enums.Earside.Left)?.TransducerData?.Transducer
                    ?? GetCommonAudiogram(Interfaces.Enums.Earside.Right)?.TransducerData?.Transducer;

                if (transducer != null)
                {
                    FittingTransducer ut = transducer.ToFittingTransducer();
                    if (ut != FittingTransducer.Undefined)
                        return ut;
                }
            }

            if (foSettings != null && foSettings.AutoFittingTransducer != FittingTransducer.Undefined)
                return foSettings.AutoFittingTransducer;

            return FittingTransducer.Undefined;
        }

        /// <summary>
        /// The base class accepts no measured data; overrides return true when they take it.
        /// </summary>
        public virtual bool SetReug(Interfaces.Enums.Earside earside, IList<GainPoint> reug, PredictionType predictionType = PredictionType.Undefined) => false;

        public virtual bool SetRecd(Interfaces.Enums.Earside earside, IList<GainPoint> recd, IRecdParams recdParams, PredictionType predictionType = PredictionType.Undefined) => false;

        protected virtual AudiometryCurveData GetCommonAudiogram(Interfaces.Enums.Earside earside, ITransducer transducer = null) => m_dataSet?.GetCommonAudiogram(earside, transducer);

        /// <summary>
        /// Returns null for fewer than three points or no required frequencies. If the point
        /// frequencies already equal requiredFreqs in the same order, the input list itself is
        /// returned; otherwise a new list holds the log-interpolated level at each required
        /// frequency, in requiredFreqs order.
        /// </summary>
        protected IList<(int Frequency, double Level)> EnsureRequiredPoints(IList<(int Frequency, double Level)> points, int[] requiredFreqs)
        {
            if (points == null || points.Count < 3 || requiredFreqs == null)
                return null;

            if (points.Count == requiredFreqs.Length
                && requiredFreqs.SequenceEqual(points.Select(p => p.Frequency)))
                return points;

            LogInterpolator interpolator = new LogInterpolator(points.Select(p => p.Frequency).ToArray(), points.Select(p => p.Level).ToArray());

            IList<(int Frequency, double Level)> result = new List<(int Frequency, double Level)>();
            foreach (var req in requiredFreqs)
            {
                result.Add((req, interpolator[req]));
            }

            return result;
        }

        protected AudiometryCurveData EnsureRequiredThresholds(AudiometryCurveData curveData, int[] requiredFreqs, bool interpolate = true)
        {
            if (curveData == null)
                return null;

            // Only points whose status passes CanUseForFitting count towards coverage and
            // interpolation.
            var validCurveData = curveData.Where(p => p.Status.CanUseForFitting()).ToList();

            // Full coverage returns the caller's own object, not a clone.
            if (requiredFreqs.All(f => validCurveData.Any(p => p.Frequency == f)))
                return curveData;
            else if (validCurveData.Count < 2)
                return null;

            if (interpolate)
            {
                LogInterpolator interpolator = new LogInterpolator(validCurveData.Select(p => p.Frequency).ToArray(), validCurveData.Select(p => p.Level).ToArray());

                // Changes go to a clone so the caller's curve stays untouched.
                curveData = (AudiometryCurveData)curveData.Clone();

                foreach (int f in requiredFreqs)
                {
                    // Only frequencies with no point at all get an Estimated point; a frequency
                    // that has an unusable point keeps it, and the final check then rejects the
                    // curve.
                    if (!curveData.Any(p => p.Frequency == f))
                        curveData.Add(new AudiometryDataPoint(f, interpolator[f], AudStatus.Estimated));
                }
            }
            else
            {
                curveData = (AudiometryCurveData)curveData.Clone();

                foreach (int f in requiredFreqs)
                {
                    AudiometryDataPoint point = validCurveData.FirstOrDefault(p => p.Frequency == f);
                    if (point != null)
                        continue;
                    else
                        curveData.Add(new AudiometryDataPoint(f, 999, AudStatus.Estimated));
                }
            }

            // Every required frequency must end with a usable point; whether the added Estimated
            // points qualify is decided by CanUseForFitting.
            if (requiredFreqs.Any(f => !curveData.Any(p => p.Frequency == f && p.Status.CanUseForFitting())))
                return null;

            return curveData;
        }

        /// <summary>
        /// Adds the interpolated gain of redd to each threshold level. First and Last serve as
        /// range bounds, so redd must be sorted by ascending frequency; thresholds outside that
        /// range are dropped rather than extrapolated. Example: redd has 8 at 1000 Hz, a 40 dB
        /// threshold at 1000 Hz becomes 48.
        /// </summary>
        protected IList<FittingPoint> MakeSplAudiogram(AudiometryCurveData curveData, IList<GainPoint> redd)
        {
            if (curveData == null || curveData.Count == 0 || redd == null || redd.Count == 0)
                return null;

#pragma warning disable CS0618, CA1416
            List<FittingPoint> result = new List<FittingPoint>();

            LogInterpolator interpolator = new LogInterpolator(redd.Select(p => (double)p.Frequency).ToArray(), redd.Select(p => p.Gain).ToArray());
            foreach (AudiometryDataPoint point in curveData)
            {
                if (point.Frequency < redd.First().Frequency)
                    continue;
                if (point.Frequency > redd.Last().Frequency)
                    continue;

                result.Add(new FittingPoint(point.Frequency, point.Level + interpolator[point.Frequency]));
            }
#pragma warning restore CS0618, CA1416

            return result;
        }

        public virtual IList<FittingCurveType> SupportedCurveTypes
        {
            get => m_supportedCurveTypes;
            protected set => m_supportedCurveTypes = value;
        }

        /// <summary>
        /// Log-interpolated gain of list at freq, read through index delegates instead of copying
        /// the list.
        /// </summary>
        protected double GetLevel(IList<GainPoint> list, int freq) => LogInterpolator.CalculateY(freq, () => list.Count, i => list[i].Frequency, i => list[i].Gain);

        /// <summary>
        /// The channel count comes from the argument, else the ear's NumberOfChannels, else 1, and
        /// is at least 1.
        /// </summary>
        protected IList<double> CalcXOverFrequencies(Interfaces.Enums.Earside earside, int? numberOfCahnnels = null, bool includeZero = false)
        {
            var hearingAidSetting = FittingSettings?.GetHearingAidSettings(earside);
            int numOfChannels = Math.Max(1, numberOfCahnnels ?? hearingAidSetting?.NumberOfChannels ?? 1);

            var list = new List<double>();
            if (includeZero)
                list.Add(0.0);

            // The band from sqrt(20000) ≈ 141.4 Hz to sqrt(80000000) ≈ 8944 Hz is split into
            // numOfChannels equal frequency ratios; the numOfChannels - 1 inner boundaries are
            // returned. Example: 2 channels give ft ≈ 7.95 and one crossover near 1125 Hz; 1
            // channel gives an empty list, or just 0 with includeZero.
            double t = Math.Sqrt(20000.0);
            double ft = Math.Pow(Math.Sqrt(80000000.0) / t, 1.0 / numOfChannels);
            for (int i = 1; i < numOfChannels; i++)
            {
                list.Add(t * Math.Pow(ft, i));
            }

            return list;
        }

        /// <summary>
        /// Default does nothing; every caller in this class passes no curve list.
        /// </summary>
        protected virtual void UpdateTargets(IList<FittingCurveType> changedCurves = null)
        { }

        /// <summary>
        /// Only ModuleType and the per-ear hearing aid settings are handled; other properties are
        /// ignored. A per-ear change rewires the subscriptions before OnSettingsChanged runs.
        /// </summary>
        private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            bool propagateEvent = false;
            bool updateHearingAidSettings = false;
            switch (args.PropertyName)
            {
                case nameof(FittingSettings.ModuleType):
                    propagateEvent = true;
                    break;
                case nameof(FittingSettings.LeftHearingAidSettings):
                case nameof(FittingSettings.RightHearingAidSettings):
                    updateHearingAidSettings = true;
                    propagateEvent = true;
                    break;
            }

            if (updateHearingAidSettings)
                UpdateHearingAidSetting();
            if (propagateEvent)
                OnSettingsChanged(args.PropertyName);
        }

        private void OnFittingOutputSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Transducer changes also notify FittingTransducer; every output-settings change then
            // reaches OnSettingsChanged.
            switch (args.PropertyName)
            {
                case nameof(FittingOutputSettings.FittingTransducer):
                case nameof(FittingOutputSettings.AutoFittingTransducer):
                    OnPropertyChanged(nameof(FittingTransducer));
                    break;
            }

            OnSettingsChanged(args.PropertyName);
        }

        protected virtual void OnSettingsChanged(string propertyName = null)
        {
            if (!IsSuppressed)
                UpdateTargets();
        }

        protected virtual void OnClientChanged()
        {
            if (!IsSuppressed)
                UpdateTargets();
        }

        protected virtual void OnHearingAidSettingsChanged(string propertyName)
        {
            if (!IsSuppressed)
                UpdateTargets();
        }

        private void OnFittingClientSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // FittingAge changes are ignored; any other client property counts as a client change.
            if (!Equals(args.PropertyName, nameof(FittingClientSettings.FittingAge)))
                OnClientChanged();
        }

        private void OnFittingHearingAidSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (!(sender is HearingAidSettings hSettings))
                return;

            // The settings object itself decides, through IgnoreTargets, which of its properties
            // leave targets unaffected.
            if (!hSettings.IgnoreTargets(args.PropertyName))
                OnHearingAidSettingsChanged(args.PropertyName);
        }

        protected virtual void UpdateHearingAidSetting()
        {
            for (int i = 0; i < m_hearingAidSettings.Length; i++)
            {
                // With no settings, null is passed for each ear.
                this.ReplaceProperty(FittingSettings?.GetHearingAidSettings(((int)i).ToEarside()), ref m_hearingAidSettings[i], OnFittingHearingAidSettingsPropertyChanged);
            }
        }

        public event Action<IList<FittingCurveType>> TargetsUpdated;
        /// <summary>
        /// Lets subclasses skip building update lists when nobody listens.
        /// </summary>
        protected bool CanInvokeTargetsUpdated => TargetsUpdated != null;
        protected void InvokeTargetsUpdated(IList<FittingCurveType> curves) => TargetsUpdated?.Invoke(curves);

        public Exception LastException
        {
            get => m_lastException;
            set => SetProperty(value, ref m_lastException);
        }

        // ISuppressable interface implementation

        public void Suppress(bool suppress, bool updateOnRelease = true)
        {
            // Calls must pair: each Suppress(true) needs one Suppress(false). Releases at depth
            // zero are ignored, and only the release that reaches zero recalculates, and only when
            // updateOnRelease is true.
            if (suppress)
            {
                m_suppressDepth++;
            }
            else
            {
                if (m_suppressDepth > 0)
                {
                    m_suppressDepth--;

                    if (m_suppressDepth == 0 && updateOnRelease)
                        UpdateTargets();
                }
            }
        }

        public bool IsSuppressed => m_suppressDepth > 0;

        #region IDisposable

        /// <summary>
        /// Detaches the three handlers added in the Settings setter; m_settings itself keeps its
        /// value.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_settings != null)
            {
                m_settings.PropertyChanged -= OnSettingsPropertyChanged;
                m_settings.FittingClientSettings.PropertyChanged -= OnFittingClientSettingsPropertyChanged;
                m_settings.FittingOutputSettings.PropertyChanged -= OnFittingOutputSettingsPropertyChanged;
            }
        }

        #endregion

    }
}
