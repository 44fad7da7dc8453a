/*
 * Connects an external IMC prescription service to the suite's target calculator manager. Register
 * creates one calculator for each rationale the service offers and selects it for each supported
 * test. ProcessImcTargets receives targets as they arrive and resamples each curve onto the
 * standard audiometric frequencies. It stores them in the static TargetCache, keyed by friendly
 * rationale name, ear, curve type and input level, writes any audiograms into the current
 * audiometry, and notifies the calculator. ImcTargetCalculator.CalculateTarget reads only that
 * cache; on a miss it asks IMC for the data and returns null until the asynchronous answer is
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using Common.Interfaces.Enums;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Targets;
using Common.TargetCalculator;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core;
using Common.SuiteTools;

namespace Common.Imc
{
    /// <summary>
    /// One instance per rationale, describing what it can compute; the actual work is done by the
    /// nested ImcTargetCalculator, which Calculator creates on first access and then reuses.
    /// </summary>
    internal class ImcExternalTargetCalculator : IExternalTargetCalculator
    {
        private ImcTargetCalculator m_calculator;
        /// <summary>
        /// Replaced on every Register call; that single list instance is shared by all calculators
        /// created in the same call.
        /// </summary>
        private static IList<TestId> m_supportedTests;

        /// <summary>
        /// Resolves the suite-wide manager, or registers a new one if none resolves; this runs
        /// once, when the type is initialized.
        /// </summary>
        public static TargetCalculatorManager TargetManager { get; } = SuiteProps.Resolve<TargetCalculatorManager>() ?? SuiteProps.Register<TargetCalculatorManager>(new TargetCalculatorManager());
        internal static ImcControl ImcControl => ImcControl.Current;

        // ReSharper disable once InconsistentNaming
        internal static readonly Dictionary<string, Dictionary<Earside, Dictionary<FittingCurveType, Dictionary<int, IList<FittingPoint>>>>> TargetCache = new Dictionary<string, Dictionary<Earside, Dictionary<FittingCurveType, Dictionary<int, IList<FittingPoint>>>>>();

        /// <summary>
        /// Substring patterns, matched case-insensitively against incoming rationale names; any
        /// name containing the first item is shown under the second item.
        /// </summary>
        private static readonly List<(string, string)> m_knownNamesMap = new List<(string, string)>
        {
            ("FVM.FittingRationale", "Proprietary Rationale")
        };

        /// <summary>
        /// Memo of full rationale name to friendly name, filled only by ToFriendlyName, so
        /// FromFriendlyName can reverse only names that have already passed through it.
        /// </summary>
        private static readonly List<(string, string)> m_nameMap = new List<(string, string)>();

        /// <summary>
        /// Tries an exact memo hit first, then a pattern match. For example, a name containing
        /// "FVM.FittingRationale" yields "Proprietary Rationale" and that pair is memoized. A name
        /// that matches nothing is returned unchanged and is not memoized.
        /// </summary>
        private static string ToFriendlyName(string rationaleName)
        {
            var rationale = m_nameMap.FirstOrDefault(n => rationaleName.Equals(n.Item1, StringComparison.InvariantCultureIgnoreCase));
            // A default tuple means FirstOrDefault found nothing.
            if (rationale != default) return rationale.Item2;
            rationale = m_knownNamesMap.FirstOrDefault(n => rationaleName.IndexOf(n.Item1, StringComparison.InvariantCultureIgnoreCase) != -1);
            if (rationale != default)
            {
                m_nameMap.Add((rationaleName, rationale.Item2));
                return rationale.Item2;
            }
            return rationaleName;
        }

        /// <summary>
        /// Reverses only through the memo; if two rationales share a friendly name, the first one
        /// added wins. Unknown names pass through unchanged.
        /// </summary>
        private static string FromFriendlyName(string friendlyName)
        {
            var rationale = m_nameMap.FirstOrDefault(n => n.Item2.Equals(friendlyName, StringComparison.InvariantCultureIgnoreCase));
            if (rationale != default) return rationale.Item1;
            return friendlyName;
        }

        /// <summary>
        /// Builds the test list from the advertised target types, derives the curve types from
        /// those tests, then creates and selects one calculator per rationale, all sharing the same
        /// lists and levels.
        /// </summary>
        public static void Register(ImcRpcExternalPrescriptionRequest request)
        {
            m_supportedTests = new List<TestId>();
            var supportedCurves = new List<FittingCurveType>();
            foreach (var supportedType in request.supportedTargetTypes)
            {
                var testId = TestIdFromImc(supportedType);
                if (testId != TestId.None)
                {
                    m_supportedTests.Add(testId);
                    // A REAR target also makes RECD a supported test.
                    if (testId == TestId.REAR)
                    {
                        m_supportedTests.Add(TestId.RECD);
                    }
                }
            }
            foreach (var test in m_supportedTests)
            {
                var curves = test.ToFittingCurveTypes();
                if (curves != null) supportedCurves.AddRange(curves);
            }
            // The audiogram curves are always supported because ProcessImcAudiograms caches them
            // for every rationale.
            supportedCurves.Add(FittingCurveType.AcInSpl);
            supportedCurves.Add(FittingCurveType.UclInSpl);
            int[] supportedLevels = request.supportedLevels;
            
            foreach (var rationale in request.supportedRationales)
            {
                var friendlyName = ToFriendlyName(rationale);
                TargetManager.AddCustomCalculator(friendlyName, new ImcExternalTargetCalculator {
                    Name = friendlyName,
                    SupportedTests = m_supportedTests,
                    SupportedCurveTypes = supportedCurves,
                    SupportedLevels = supportedLevels,
                });
                // Runs for each rationale in request order, so each one in turn is selected for
                // every supported test.
                foreach (var test in m_supportedTests) TargetManager.SelectPrescription(test, friendlyName);
            }
        }

        public string Name { get; set; }
        public FittingPrescriptionType FittingType => FittingPrescriptionType.CustomDynamic;
        public IList<TestId> SupportedTests { get; set; }
        public IList<FittingCurveType> SupportedCurveTypes { get; set; }
        public IList<int> SupportedLevels { get; set; }
        public ITargetCalculator Calculator => m_calculator ?? (m_calculator = new ImcTargetCalculator(this) { Name = Name });

        /// <summary>
        /// All three SPL curve kinds map to the single IMC "REAR" target; a null result means the
        /// curve cannot be requested from IMC.
        /// </summary>
        internal static string CurveTypeToImc(FittingCurveType fittingCurveType) 
        {
            switch (fittingCurveType)
            {
                case FittingCurveType.REIG: return "InsertionGain";
                case FittingCurveType.PeakSpl:
                case FittingCurveType.REARSpl:
                case FittingCurveType.LtasSpl: return "REAR";
                default: return null;
            }
        }

        /// <summary>
        /// "REAR" maps back only to REARSpl, so PeakSpl and LtasSpl are served from the REARSpl
        /// cache entry.
        /// </summary>
        internal static FittingCurveType CurveTypeFromImc(string type)
        {
            if (String.IsNullOrEmpty(type)) return FittingCurveType.None;
            if (type.Equals("InsertionGain", StringComparison.InvariantCultureIgnoreCase)) return FittingCurveType.REIG;
            if (type.Equals("REAR", StringComparison.InvariantCultureIgnoreCase)) return FittingCurveType.REARSpl;
            return FittingCurveType.None;
        }

        /// <summary>
        /// Enum.TryParse is case-sensitive here; on failure the result is (Earside)(-1), which
        /// ProcessImcAudiograms rejects through IsSingleSide.
        /// </summary>
        internal static Earside EarsideFromImc(string side)
        {
            if (Enum.TryParse(side, out Earside targetSide)) return targetSide;
            return (Earside)(-1);
        }

        internal static TestId TestIdFromImc(string type)
        {
            if (String.IsNullOrEmpty(type)) return TestId.None;
            if (type.Equals("InsertionGain", StringComparison.InvariantCultureIgnoreCase)) return TestId.REIG;
            if (type.Equals("REAR", StringComparison.InvariantCultureIgnoreCase)) return TestId.REAR;
            return TestId.None;
        }

        /// <summary>
        /// For each target entry: validate the side, resolve the calculator by friendly name,
        /// validate targetType, cache the resampled curve under its level, apply audiograms, then
        /// notify. An exception stops the loop and leaves earlier entries cached.
        /// </summary>
        public static void ProcessImcTargets(ImcRpcExternalTarget targets)
        {
            foreach (var ipcTarget in targets.targets)
            {
                if (!Enum.TryParse(ipcTarget.side, out Earside targetSide)) throw new ImcRpcException(ImcRpcErrorCode.InvalidParams, "Invalid earside");
                var targetCalculator = (ImcTargetCalculator)TargetManager.CreateCalculator(ToFriendlyName(targets.rationale));
                if (targetCalculator == null) throw new ImcRpcException(ImcRpcErrorCode.InvalidParams, "Invalid target rationale: " + targets.rationale);

                var changedCurves = new List<FittingCurveType>();
                lock (TargetCache)
                {
                    // Throwing inside the lock is fine, because the lock statement releases it on
                    // exit.
                    if (CurveTypeFromImc(targets.targetType) == FittingCurveType.None) throw new ImcRpcException(ImcRpcErrorCode.InvalidParams, "Invalid targetType: " + targets.targetType);
                    var fittingPoints = ToFittingPoints(ipcTarget.curve);
                    // An empty or unusable curve leaves the cache untouched and does not report
                    // that curve type as changed.
                    if (fittingPoints != null && fittingPoints.Any())
                    {
                        var changedTarget = CurveTypeFromImc(targets.targetType);
                        // Overwrites any target already cached for this rationale, ear, type and
                        // level.
                        EnsureCache(ToFriendlyName(targets.rationale), EarsideFromImc(ipcTarget.side), changedTarget)[ipcTarget.level] = fittingPoints;
                        changedCurves.Add(changedTarget);
                    }
                }
                // Audiograms are reapplied for each target entry; the cache check in
                // ProcessImcAudiograms makes the later passes skip them.
                ProcessImcAudiograms(targetCalculator, targets, changedCurves);
                // ReSharper disable once InconsistentlySynchronizedField
                targetCalculator.NotifyTargetChange(changedCurves);
            }
        }

        /// <summary>
        /// Resamples onto AudConstants.AllFrequencies between 125 and 12500 Hz, limited to the
        /// first and last point frequencies, so points are expected in ascending order. For each
        /// grid frequency it takes the nearest point if it lies within about one twelfth of that
        /// frequency. At 1000 Hz that is roughly 917 to 1083, so a point at 1050 is kept. The point
        /// keeps its own rounded frequency, not the grid value.
        /// </summary>
        private static IList<FittingPoint> ToFittingPoints(ImcRpcRemCurve curve)
        {
            // Null or empty input gives null, which every caller treats as nothing to store.
            if (curve?.points == null || !curve.points.Any()) return null;
            var points = curve.points;
            var fittingPoints = new List<FittingPoint>();
            var min = points.First().Frequency;
            var max = points.Last().Frequency;
            var freqs = AudConstants.AllFrequencies;
            foreach (var freq in freqs)
            {
                if (freq >= 125 && freq <= 12500 && freq >= min && freq <= max)
                {
                    var point = points.OrderBy(p => Math.Abs(p.Frequency - freq)).First();
                    if ((point.Frequency <= freq && point.Frequency > freq - freq / 12) || (point.Frequency > freq && point.Frequency < freq + freq / 12))
                        fittingPoints.Add(new FittingPoint((int)Math.Round(point.Frequency, MidpointRounding.AwayFromZero), point.Output));
                }
            }
            return fittingPoints;
        }

        private static void ProcessImcAudiograms(ImcTargetCalculator calc, ImcRpcExternalTarget targets, IList<FittingCurveType> changedCurves)
        {
            // A request without audiograms changes nothing here.
            if (targets.audiograms == null) return;

            foreach (var audiogram in targets.audiograms)
            {
                var earside = EarsideFromImc(audiogram.side);
                // Throws for an unparseable side and for any value IsSingleSide rejects.
                if (earside.IsSingleSide() == false) throw new ImcRpcException(ImcRpcErrorCode.InvalidParams, "Invalid earside");

                var ac = ToFittingPoints(audiogram.ac);
                // Once AC is cached for this rationale and ear, the whole audiogram is skipped,
                // UCL included, so later audiograms for that ear are ignored while the cache entry
                // exists.
                if (ac == null || ac.Count == 0 || FindCachedTarget(calc.Name, earside, FittingCurveType.AcInSpl, 0) != null) continue;

                // This must run before MakeSpl, which changes the point gains in place: the
                // audiometry receives HL values and the cache receives SPL values.
                AddHLAudiogram(earside, ThresholdType.Threshold, TransducerType.AC, ac);
                if (audiogram.HLSPLConversion?.points != null && audiogram.HLSPLConversion.points.Any()) MakeSpl(ac, audiogram.HLSPLConversion.points);
                // Audiogram curves are always stored at input level 0, matching what
                // CalculateTarget looks up.
                lock (TargetCache) EnsureCache(ToFriendlyName(targets.rationale), EarsideFromImc(audiogram.side), FittingCurveType.AcInSpl)[0] = ac;
                changedCurves.Add(FittingCurveType.AcInSpl);
                
                var ucl = ToFittingPoints(audiogram.ucl);
                if (ucl == null || ucl.Count == 0 || FindCachedTarget(calc.Name, earside, FittingCurveType.UclInSpl, 0) != null) continue;

                AddHLAudiogram(earside, ThresholdType.UCL, TransducerType.AC, ucl);
                if (audiogram.HLSPLConversion?.points != null && audiogram.HLSPLConversion.points.Any()) MakeSpl(ucl, audiogram.HLSPLConversion.points);
                lock (TargetCache) EnsureCache(ToFriendlyName(targets.rationale), EarsideFromImc(audiogram.side), FittingCurveType.UclInSpl)[0] = ucl;
                changedCurves.Add(FittingCurveType.UclInSpl);
            }
        }

        /// <summary>
        /// Replaces the current curve with rounded values, then marks it read-only so that later
        /// calls leave it alone. It also clears HasNewData on the audiometry data set.
        /// </summary>
        private static void AddHLAudiogram(Earside earside, ThresholdType thresholdType, TransducerType transducerType, IList<FittingPoint> points)
        {
            var audiogram = ImcControl.ImcData.GetCurrentAudiometryCurve(earside, thresholdType, transducerType);
            // Also covers a curve this method has already filled.
            if (audiogram.IsReadOnly) return;
            audiogram.Clear();
            foreach (var point in points)
            {
                audiogram.Add(new AudiometryDataPoint(point.Frequency, (int)Math.Round(point.Gain, MidpointRounding.AwayFromZero)));
            }
            audiogram.IsReadOnly = true;
            var dataSet = ImcControl.ImcData.GetAudiometryDataSet();
            if (dataSet != null) dataSet.HasNewData = false;
        }

        /// <summary>
        /// Adds, in place, the conversion output at the nearest frequency. For example, 40 dB HL at
        /// 1000 Hz with a 7.5 conversion there becomes 47.5. Callers check that the conversion list
        /// is non-empty, which First needs.
        /// </summary>
        private static void MakeSpl(IList<FittingPoint> points, List<IpcRemPoint> hlToSpl)
        {
            foreach (var point in points)
            {
                var spl = hlToSpl.OrderBy(p => Math.Abs(point.Frequency - p.Frequency)).First();
                point.Gain = point.Gain + spl.Output;
            }
        }

        /// <summary>
        /// Creates any missing nesting level and returns the innermost level-to-curve dictionary,
        /// which the caller then writes into. The lock is re-entrant, so calling this while already
        /// holding TargetCache is fine.
        /// </summary>
        private static Dictionary<int, IList<FittingPoint>> EnsureCache(string rationale, Earside earside, FittingCurveType targetType)
        {
            lock(TargetCache)
            {
                if (!TargetCache.ContainsKey(rationale)) TargetCache[rationale] = new Dictionary<Earside, Dictionary<FittingCurveType, Dictionary<int, IList<FittingPoint>>>>();
                if (!TargetCache[rationale].ContainsKey(earside)) TargetCache[rationale][earside] = new Dictionary<FittingCurveType, Dictionary<int, IList<FittingPoint>>>();
                if (!TargetCache[rationale][earside].ContainsKey(targetType)) TargetCache[rationale][earside][targetType] = new Dictionary<int, IList<FittingPoint>>();
                return TargetCache[rationale][earside][targetType];
            }
        }

        /// <summary>
        /// Returns null when the name is empty or when any key along the path is missing; otherwise
        /// it returns the stored list instance itself.
        /// </summary>
        internal static IList<FittingPoint> FindCachedTarget(string rationaleName, Earside earside, FittingCurveType fittingCurveType, int inputLevel)
        {
            lock (TargetCache)
            {
                if (String.IsNullOrEmpty(rationaleName)) return null;
                if (!TargetCache.TryGetValue(rationaleName, out var earSides)) return null;
                if (!earSides.TryGetValue(earside, out var curveTypes)) return null;
                if (!curveTypes.TryGetValue(fittingCurveType, out var inputLevels)) return null;
                if (!inputLevels.TryGetValue(inputLevel, out var target)) return null;
                return target;
            }
        }

        // Returns true if we have invalidated existing InsertionGain target
        internal static bool RecalculateReig(string rationaleName, Earside earside)
        {
            // Removes only the REIG entry for that ear. It returns true whenever the rationale and
            // ear entries exist, even if no REIG was stored.
            lock (TargetCache)
            {
                if (TargetCache.TryGetValue(rationaleName, out var earSides) && earSides.TryGetValue(earside, out var curveTypes))
                {
                    curveTypes.Remove(FittingCurveType.REIG);
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Looks up targets in the shared static cache under its own Name, which is the friendly
        /// rationale name, and keeps the current REUG per ear to send with IMC requests.
        /// </summary>
        internal class ImcTargetCalculator : CustomTargetCalculator
        {
            private readonly ImcExternalTargetCalculator m_parent;
            /// <summary>
            /// Last REUG set per ear; SetReug compares against it to avoid refetching.
            /// </summary>
            private readonly Dictionary<Earside, IList<GainPoint>> m_reug = new Dictionary<Earside, IList<GainPoint>>();
            public ImcTargetCalculator(ImcExternalTargetCalculator parent) : base(parent.SupportedCurveTypes)
            {
                m_parent = parent;
            }

            private IList<FittingPoint> FindCachedTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel)
            {
                return ImcExternalTargetCalculator.FindCachedTarget(Name, earside, fittingCurveType, inputLevel);
            }

            /// <summary>
            /// Level snapping example: with supported levels {50, 65, 80}, a request for 63 uses 65
            /// (distance 2). A request for 58 is nearer to 65 at distance 7 and returns null. A
            /// requested level of 0 skips snapping and reads level 0.
            /// </summary>
            public override TargetData CalculateTarget(Earside earside, FittingCurveType fittingCurveType, int requestedLevel)
            {
                IList<FittingPoint> target = null;
                var inputLevel = 0;
                if (requestedLevel != 0)
                {
                    // Needs SupportedLevels to be non-empty whenever the requested level is
                    // nonzero.
                    inputLevel = m_parent.SupportedLevels.OrderBy(l => Math.Abs(l - requestedLevel)).First();
                    if (Math.Abs(requestedLevel - inputLevel) > 2.5) return null; // Requested level too far from any supported level
                }
                switch (fittingCurveType)
                {
                    case FittingCurveType.REIG:
                        target = FindCachedTarget(earside, fittingCurveType, inputLevel);
                            break;
                    case FittingCurveType.PeakSpl:
                    case FittingCurveType.REARSpl:
                    case FittingCurveType.LtasSpl:
                        // All SPL kinds share the REARSpl entry, matching CurveTypeToImc.
                        target = FindCachedTarget(earside, FittingCurveType.REARSpl, inputLevel);
                        break;
                    // Estimate curves are never returned from here; a miss only triggers a
                    // prefetch of the REAR target.
                    case FittingCurveType.NL3wEstimate:
                    case FittingCurveType.DSL3wEstimate:
                        target = FindCachedTarget(earside, FittingCurveType.REARSpl, inputLevel);
                        if (target == null) RequestTargetFromImc(earside, CurveTypeToImc(FittingCurveType.REARSpl), inputLevel);
                        return null;
                    case FittingCurveType.AcInSpl:
                    case FittingCurveType.UclInSpl:
                        target = FindCachedTarget(earside, fittingCurveType, 0);
                        break;
                }
                if (target != null)
                {
                    // PeakSpl is served as a shifted copy, REAR plus 10 dB, so the cached list
                    // itself is left unchanged.
                    if (fittingCurveType == FittingCurveType.PeakSpl) target = target.Select(p => new FittingPoint(p.Frequency, p.Gain + 10)).ToList();
                    return new TargetData
                    {
                        Target = target,
                    };
                }
                // On a miss, only curve types IMC knows are requested; AC, UCL and the rest simply
                // return null. An answer arrives later through ProcessImcTargets, which raises the
                // targets-updated notification.
                var imcTarget = CurveTypeToImc(fittingCurveType);
                if (imcTarget != null) RequestTargetFromImc(earside, imcTarget, inputLevel);
                return null;
            }

            /// <summary>
            /// Sends the original, non-friendly rationale name together with one level, one side,
            /// and that ear's REUG if one has been set.
            /// </summary>
            private void RequestTargetFromImc(Earside earside, string imcTargetType, int inputLevel)
            {
                if (imcTargetType == null) return;
                m_reug.TryGetValue(earside, out var earReug);
                var requestTarget = new ImcRpcRequestExternalTarget()
                {
                    rationale = FromFriendlyName(Name),
                    levels = new[] { inputLevel },
                    sides = new[] { earside.ToString() },
                    targetType = imcTargetType,
                    reug = earReug != null ? new ImcRpcRemCurve
                    {
                        points = earReug.Select(p => new IpcRemPoint { Frequency = p.Frequency, Output = p.Gain }).ToList()
                    } : null
                };
                ImcExtensions.RequestExternalTarget(requestTarget);
            }

            /// <summary>
            /// Returns false when the REUG is unchanged, by reference or element by element; null
            /// followed by null counts as the same reference. Otherwise it stores the REUG, drops
            /// the cached REIG, and notifies so that REIG is requested again with the new REUG.
            /// </summary>
            public override bool SetReug(Earside earside, IList<GainPoint> reug, PredictionType predictionType)
            {
                m_reug.TryGetValue(earside, out var currentReug);
                if (ReferenceEquals(currentReug, reug) || reug != null && currentReug != null && reug.SequenceEqual(currentReug)) return false; // No need to refetch from Imc if the same REUG
                m_reug[earside] = reug;
                // ReSharper disable once InconsistentlySynchronizedField
                if (RecalculateReig(Name, earside)) NotifyTargetChange(new List<FittingCurveType> { FittingCurveType.REIG });
                return true;
            }

            /// <summary>
            /// Lets the outer static code raise the base class's targets-updated notification.
            /// </summary>
            internal void NotifyTargetChange(IList<FittingCurveType> changedTargets)
            {
                InvokeTargetsUpdated(changedTargets);
            }
        }
    }

    /// <summary>
    /// The negative values are the standard JSON-RPC 2.0 error codes; the positive values are
    /// application-specific.
    /// </summary>
    internal enum ImcRpcErrorCode
    {
        InternalServerError = 1,
        VersionUnsupported = 2,
        ParseError = -32700,
        InvalidRequest = -32600,
        MethodNotFound = -32601,
        InvalidParams = -32602,
        InternalError = -32603,
    }
}
