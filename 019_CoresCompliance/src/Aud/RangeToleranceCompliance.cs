/*
 * Runs audiology compliance checks over tone, speech-recognition and word-recognition data sets
 * and reports each check's findings as infractions on a compliance event. Every internal check
 * method follows the same sequence on the inherited ComplianceEvent: it sets Info and Category,
 * returns false if validation fails, gathers infractions, sends the event through
 * AudComplianceControl.Current and replaces it with a fresh AudComplianceEvent so the next check
 * starts empty. The masking checks first convert each non-empty curve into an
 * EffectiveMasking.BinauralRange. The nested validators then compare ranges across ears and
 * transducers, using thresholds read from ComplianceSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Helpers.Calc;
using Common.Data.Aud.Speech;
using Common.Data.Aud.WordRecognition;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using static Cores.Compliance.Aud.AudComplianceProcessing;
using System.Reflection;

namespace Cores.Compliance.Aud
{
    /// <summary>
    /// Each check returns true only when it produced at least one infraction. Because
    /// ComplianceEvent is shared across calls, a check that sends the event must replace it
    /// afterwards, or the next check's infractions would be added to the previous event.
    /// </summary>
    internal class RangeToleranceCompliance : BaseAudValidationClass
    {
        /// <summary>
        /// Compares each ear and transducer's PTA from the tone curves with the level of the last
        /// scored SRT point for the same ear and transducer. An infraction is raised when the
        /// absolute gap is larger than PSAMaximumAllowed. Example: PTA 30 and SRT 45 give a gap of
        /// 15, which is reported only if the setting is below 15.
        /// </summary>
        internal bool BeyondPTASRTThreshold(AudiometryDataSet toneDataSet, SpeechRecognitionDataSet srtDataSet)
        {
            ComplianceEvent.Info = MethodBase.GetCurrentMethod().Name;
            ComplianceEvent.Category = Cores.Compliance.ComplianceEvent.Categories.PTASRTThreshold;

            // On a failed validation the event is still sent, carrying only Info and Category, and
            // is then reset before returning false.
            if (!Validate(toneDataSet) || !Validate(srtDataSet))
            {
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                ComplianceEvent = new AudComplianceEvent();
                return false;
            }
            List<(double, Earside, TransducerType, double)> validationResults = new List<(double, Earside, TransducerType, double)>();
            List<(Earside, TransducerType, double)> ptaList = new List<(Earside, TransducerType, double)>();
            double maxAllowed = ComplianceSettings.PSAMaximumAllowed;
            foreach (var curve in toneDataSet)
            {
                // A curve adds a PTA entry only when the calculator produces a value. Curves
                // lacking the configured frequencies therefore never take part in the comparison.
                var result = new PTACalculator(AudGeneralSettings.PTAFrequencies, curve);
                if (result.PTAValue.HasValue)
                {
                    ptaList.Add((curve.Earside, curve.TransducerData.Type, result.PTAValue.Value));
                }
            }

            foreach (var srtCurve in srtDataSet.Data)
            {
                if (!srtCurve.HasData) continue;
                // The SRT level is the last scored point only. Curves with data but no scored
                // point are skipped rather than compared.
                var lastPoint = srtCurve.LastScoredDataPoint;
                if (lastPoint == null) continue;
                // FirstOrDefault returns the default tuple when no PTA shares this ear and
                // transducer. That case is detected through the transducer field in the next step,
                // and the SRT curve is skipped.
                var refPTA = ptaList.FirstOrDefault(e => e.Item1 == srtCurve.Earside && e.Item2 == srtCurve.TransducerData.Type);
                if (refPTA.Item2 == default(TransducerType)) continue;
                var diff = Math.Abs(refPTA.Item3 - lastPoint.Level);
                if (diff > maxAllowed)
                {
                    validationResults.Add((diff, refPTA.Item1, refPTA.Item2, lastPoint.Level));
                }
            }
            foreach (var (diff, ear, transducer, srtLevel) in validationResults)
            {
                ComplianceEvent.Infractions.Add(new Infraction
                {
                    Label = $"7.1 {ComplianceResources.Compliance_PTASRTThreshold_Label}",
                    Value = string.Format(ComplianceResources.Compliance_PTASRTThreshold_Details, ear.ToString(), transducer.ToString(), srtLevel.ToString("F2"), diff.ToString("F2"))
                });
            }
            AudComplianceControl.Current?.SendEvent(ComplianceEvent);
            ComplianceEvent = new AudComplianceEvent();
            return validationResults.Any();
        }

        /// <summary>
        /// Checks each AC point against the bone point at the same frequency and ear, using
        /// MaskingLevel when present and Level otherwise. When the gap reaches BNAllowedDifference,
        /// it requires a bone point on the opposite ear (5.1). If BN_MaskedThreshold is set, it
        /// also requires that the same-ear bone point was masked (5.2). Example: AC 50 and bone 20
        /// at 1000 Hz give a gap of 30.
        /// </summary>
        internal bool BoneNeededOnSecondEar(AudiometryDataSet toneDataSet)
        {
            ComplianceEvent.Info = MethodBase.GetCurrentMethod().Name;
            ComplianceEvent.Category = Cores.Compliance.ComplianceEvent.Categories.BcAllowedDifference;

            if (!Validate(toneDataSet))
            {
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                ComplianceEvent = new AudComplianceEvent();
                return false;
            }

            // Points are pooled per transducer type across both ears, and each tuple keeps its own
            // ear so that matches can be made by ear and frequency later.
            Dictionary<TransducerType, List<(int, Earside, double, bool)>> curves = new Dictionary<TransducerType, List<(int, Earside, double, bool)>>();

            foreach (var curveData in toneDataSet)
            {
                if (!curves.ContainsKey(curveData.TransducerData.Type))
                {
                    curves.Add(curveData.TransducerData.Type, curveData.Collection.Select(f => (f.Frequency, curveData.Earside, f.MaskingLevel ?? f.Level, f.IsMasked)).ToList());
                }
                else
                {
                    curves[curveData.TransducerData.Type].AddRange(curveData.Collection.Select(f => (f.Frequency, curveData.Earside, f.MaskingLevel ?? f.Level, f.IsMasked)).ToList());
                }

            }
            // Only when both AC and Bone points exist is the event sent and reset. Otherwise the
            // method returns false and leaves the event as it is.
            if (curves.ContainsKey(TransducerType.AC) && curves.ContainsKey(TransducerType.Bone))
            {
                var acResults = curves[TransducerType.AC].ToList();
                var bcResults = curves[TransducerType.Bone].ToList();
                foreach (var (frequency, ear, level, masked) in acResults)
                {
                    if (!bcResults.Exists(d => d.Item1 == frequency && d.Item2 == ear)) continue;
                    // If several bone points share an ear and frequency, only the first one found
                    // is compared.
                    var bc = bcResults.First(d => d.Item1 == frequency && d.Item2 == ear);
                    double difference = Math.Abs(level - bc.Item3);

                    if (difference >= ComplianceSettings.BNAllowedDifference)
                    {
                        if (!bcResults.Exists(d => d.Item1 == frequency && d.Item2 == ear.Opposite()))
                        {
                            ComplianceEvent.Infractions.Add(new Infraction
                            {
                                Label = $"5.1 {ComplianceResources.Compliance_BoneNeededOnSecondEar_Label}",
                                Value = string.Format(ComplianceResources.Compliance_BNAllowedDifference_Details, frequency, difference.ToString("F2")),
                            });
                        }
                        else
                        {
                            // The masked-bone rule applies only when the opposite ear already has
                            // a bone point, so the same gap never yields both 5.1 and 5.2.
                            if (ComplianceSettings.BN_MaskedThreshold && !bc.Item4)
                            {
                                ComplianceEvent.Infractions.Add(new Infraction
                                {
                                    Label = $"5.2 {ComplianceResources.Compliance_MaskedBoneRequired_Label}",
                                    Value = string.Format(ComplianceResources.Compliance_MaskedBoneRequired_Details, frequency, difference.ToString("F2")),
                                });
                            }
                        }
                    }
                }
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                bool hasInfractions = ComplianceEvent.Infractions.Any();
                ComplianceEvent = new AudComplianceEvent();
                return hasInfractions;
            }
            return false;
        }
        /// <summary>
        /// Tone-only masking check. Each non-empty curve becomes a binaural range, ValidateStates
        /// applies the AC and bone masking rules, and the label and value of each resulting tuple
        /// are copied into infractions. The category element of each tuple is not used.
        /// </summary>
        internal bool EffectiveMaskingRules(AudiometryDataSet toneDataSet)
        {
            ComplianceEvent.Info = MethodBase.GetCurrentMethod().Name;
            ComplianceEvent.Category = Cores.Compliance.ComplianceEvent.Categories.EffectiveMaskingRules;

            if (!Validate(toneDataSet))
            {
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                ComplianceEvent = new AudComplianceEvent();
                return false;
            }

            List<EffectiveMasking.BinauralRange> states = new List<EffectiveMasking.BinauralRange>();

            foreach (var curveData in toneDataSet)
            {
                if (curveData.Collection.Any())
                {
                    states.Add(EffectiveMasking.LoadBinauralRange(curveData));
                }
            }

            List<(ComplianceEvent.Categories, string, string)> result = EffectiveMasking.ValidateStates(states);

            foreach (var infraction in result)
            {
                ComplianceEvent.Infractions.Add(new Infraction()
                {
                    Label = infraction.Item2,
                    Value = infraction.Item3
                });
            }
            AudComplianceControl.Current?.SendEvent(ComplianceEvent);
            ComplianceEvent = new AudComplianceEvent();
            return result.Any();
        }
        /// <summary>
        /// SRT masking check. SRT ranges carry only their last scored point, and tone ranges are
        /// added so the speech rules can look up bone levels. ValidateSpeechStates runs the
        /// speech-above-best, minimum and maximum checks over the combined list.
        /// </summary>
        internal bool EffectiveMaskingRules(AudiometryDataSet toneDataSet, SpeechRecognitionDataSet srtDataSet)
        {
            ComplianceEvent.Info = MethodBase.GetCurrentMethod().Name;
            ComplianceEvent.Category = Cores.Compliance.ComplianceEvent.Categories.EffectiveMaskingRulesSRT;

            if (!Validate(toneDataSet) || !Validate(srtDataSet))
            {
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                ComplianceEvent = new AudComplianceEvent();
                return false;
            }
            List<EffectiveMasking.BinauralRange> states = new List<EffectiveMasking.BinauralRange>();

            foreach (var curveData in srtDataSet)
            {
                if (curveData.Collection.Any())
                {
                    states.Add(EffectiveMasking.LoadBinauralRange(curveData));
                }
            }
            foreach (var curveData in toneDataSet)
            {
                if (curveData.Collection.Any())
                {
                    states.Add(EffectiveMasking.LoadBinauralRange(curveData));
                }
            }

            List<Infraction> result = EffectiveMasking.ValidateSpeechStates(states);

            foreach (var infraction in result)
            {
                ComplianceEvent.Infractions.Add(new Infraction()
                {
                    Label = infraction.Label,
                    Value = infraction.Value
                });
            }
            AudComplianceControl.Current?.SendEvent(ComplianceEvent);
            ComplianceEvent = new AudComplianceEvent();
            return result.Any();
        }
        /// <summary>
        /// For each frequency present in any AC range, pairs the first right-ear point with the
        /// first left-ear point. It reports when one ear's masking level minus the other ear's
        /// threshold falls outside the EffectiveMaskingMinimumAC to EffectiveMaskingMaximumAC
        /// range. Example: a right masking level of 70 and a left level of 40 give 30. That is
        /// reported if the maximum is 25.
        /// </summary>
        private static List<ACMaskingResult> ACMaskingAboveNTE(List<EffectiveMasking.BinauralRange> binauralCollection)
        {
            var infractions = new List<ACMaskingResult>();
            var rightBinauralCollection = binauralCollection.Where(e => e.Side == Earside.Right);
            var leftBinauralCollection = binauralCollection.Where(e => e.Side == Earside.Left);

            foreach (int frequency in binauralCollection.SelectMany(f => f.Points.Select(a => a.Frequency)).Distinct())
            {
                var rightPointData = rightBinauralCollection.SelectMany(a => a.Points.Where(f => f.Frequency == frequency)).FirstOrDefault();
                var leftPointData = leftBinauralCollection.SelectMany(a => a.Points.Where(f => f.Frequency == frequency)).FirstOrDefault();

                // The lifted nullable subtraction is null whenever either ear lacks the frequency
                // or the masking level is null. A null comparison is false, so those cases add
                // nothing, and the casts only run on non-null values.
                double? rightDifference = rightPointData?.MaskingLevel - leftPointData?.Level;
                double? leftDifference = leftPointData?.MaskingLevel - rightPointData?.Level;
                if (rightDifference < ComplianceSettings.EffectiveMaskingMinimumAC || rightDifference > ComplianceSettings.EffectiveMaskingMaximumAC)
                    infractions.Add(new ACMaskingResult { Frequency = frequency, Delta = (double)rightDifference });

                if (leftDifference < ComplianceSettings.EffectiveMaskingMinimumAC || leftDifference > ComplianceSettings.EffectiveMaskingMaximumAC)
                    infractions.Add(new ACMaskingResult { Frequency = frequency, Delta = (double)leftDifference });
            }

            return infractions;
        }
        /// <summary>
        /// Returns the AC-to-bone gap at one frequency, or null when either point is missing. Under
        /// TE (same ear), a masked bone point uses its masking level and an unmasked one uses its
        /// threshold. Under NTE (opposite ears), only a masked bone point gives a value. Example:
        /// TE with an unmasked bone at 15 and AC at 45 gives 30.
        /// </summary>
        private static double? CalculateDifference(IList<AudiometryDataPoint> acPoints, IList<AudiometryDataPoint> bcPoints, int frequency, EffectiveMasking.CalculationResult.MaskingRule testSide)
        {
            double? difference = null;
            AudiometryDataPoint acFrequency = acPoints.FirstOrDefault(item => item.Frequency == frequency);
            AudiometryDataPoint boneFrequency = bcPoints.FirstOrDefault(item => item.Frequency == frequency);

            if (testSide == EffectiveMasking.CalculationResult.MaskingRule.TE)
            {
                if (acFrequency != null && boneFrequency != null)
                {
                    if (boneFrequency.IsMasked)
                        difference = Math.Abs((double)boneFrequency.MaskingLevel - (double)acFrequency.Level);
                    else
                        difference = Math.Abs(acFrequency.Level - boneFrequency.Level);
                }
            }
            else if (acFrequency != null && boneFrequency != null)
            {
                if (boneFrequency.IsMasked)
                    difference = Math.Abs((double)boneFrequency.MaskingLevel - (double)acFrequency.Level);
            }

            return difference;
        }
        /// <summary>
        /// Phone subtypes use MaskingDifferencePhones and inserts use MaskingDifferenceInserts,
        /// both as inclusive lower bounds. Any other subtype is never beyond range.
        /// </summary>
        private static bool CheckSubTypeRange(TransducerSubType key, double diff)
        {
            switch (key)
            {
                case TransducerSubType.CircumAural:
                case TransducerSubType.SupraAural:
                    return diff >= ComplianceSettings.MaskingDifferencePhones;
                case TransducerSubType.Inserts:
                    return diff >= ComplianceSettings.MaskingDifferenceInserts;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Within each AC subtype and frequency, compares the unmasked thresholds of two different
        /// ears and keeps results that CheckSubTypeRange flags. Example: inserts at 2000 Hz with
        /// right 70 and left 20 give a gap of 50, which is checked against
        /// MaskingDifferenceInserts.
        /// </summary>
        private static List<ACMaskingResult> EffectiveMaskingACCheck(List<EffectiveMasking.BinauralRange> binauralCollection)
        {
            List<ACMaskingResult> infractionsList = new List<ACMaskingResult>();
            // Records which frequency and subtype pairs already have a result. The loops visit
            // each ear pair in both orders, and the absolute gap is the same either way, so one
            // result per pair is enough.
            HashSet<(double,TransducerSubType)> frequencySubTypeDuplicateChecking = new HashSet<(double, TransducerSubType)>();
            foreach (var bySubType in binauralCollection.GroupBy(br => br.SubType))
            {
                foreach (var frequencyGroup in bySubType.SelectMany(br => br.Points).GroupBy(adp => adp.Frequency))
                {
                    // Only ranges that contain this frequency are grouped by ear. A frequency
                    // tested on a single ear is skipped, which guarantees that GetPointForStatus
                    // finds a point on both sides.
                    var binauralGroups = bySubType.Where(brp => brp.Points.Any(adp => adp.Frequency == frequencyGroup.Key)).GroupBy(br => br.Side).ToList();
                    if (binauralGroups.Count <= 1) continue;
                    foreach (var earInitial in binauralGroups)
                    {
                        foreach (var binauralGroup in binauralGroups.Where(s => s.Key != earInitial.Key))
                        {
                            int frequency = frequencyGroup.Key;
                            AudiometryDataPoint earInitialPoint = GetPointForStatus(earInitial, frequencyGroup.Key);
                            AudiometryDataPoint binauralPoint = GetPointForStatus(binauralGroup, frequencyGroup.Key);
                            // A pair where either point is masked produces no result. The reversed
                            // order compares the same two points, so it adds nothing either.
                            bool isNotMasked = !earInitialPoint.IsMasked && !binauralPoint.IsMasked;
                            double diff = Math.Abs(earInitialPoint.Level - binauralPoint.Level);
                            if (!frequencySubTypeDuplicateChecking.Contains((frequency,bySubType.Key)) && isNotMasked)
                            {
                                infractionsList.Add(new ACMaskingResult
                                {
                                    Frequency = frequency,
                                    SubType = bySubType.Key,
                                    Delta = diff,
                                    BeyondRange = CheckSubTypeRange(bySubType.Key, diff)
                                });
                                frequencySubTypeDuplicateChecking.Add((frequency, bySubType.Key));
                            }
                        }
                    }
                }
            }
            return infractionsList.Where(b => b.BeyondRange).ToList();
        }
        /// <summary>
        /// Pairs every bone range with every AC range, whatever the ear, and computes per-frequency
        /// results for each pair. It keeps only those where the gap is unacceptable or masking is
        /// required. The AC range is passed first, matching the parameter order of
        /// GetCalculationResultUsingPoints.
        /// </summary>
        private static List<EffectiveMasking.CalculationResult> EffectiveMaskingBCCheck(List<EffectiveMasking.BinauralRange> ranges)
        {
            var resultCalculations = new List<EffectiveMasking.CalculationResult>();

            foreach (var boneCondAC in ranges.Where(b => b.TransducerType == TransducerType.Bone))
            {
                foreach (var boneCondBC in ranges.Where(b => b.TransducerType == TransducerType.AC))
                {
                    GetCalculationResultUsingPoints(resultCalculations, boneCondBC, boneCondAC);
                }
            }

            return resultCalculations.Where(p => p.IsDifferenceUnacceptable || p.RequireMasking).ToList();
        }
        /// <summary>
        /// The masking rule is TE when the AC and bone ranges share an ear and NTE otherwise.
        /// Masking requirement is evaluated only under TE. Frequencies come from
        /// GetFrequencyViaLevel, so IsMaskingRequired can rely on both lists containing each
        /// frequency. Every result is created with hasMasking false.
        /// </summary>
        private static void GetCalculationResultUsingPoints(
            List<EffectiveMasking.CalculationResult> resultCalculations,
            EffectiveMasking.BinauralRange rangeAC,
            EffectiveMasking.BinauralRange rangeBC)
        {
            var acPoints = GetFrequencyViaLevel(rangeAC.Points, rangeBC.Points);
            var masking = rangeAC.Side == rangeBC.Side ? EffectiveMasking.CalculationResult.MaskingRule.TE : EffectiveMasking.CalculationResult.MaskingRule.NTE;
            foreach (var frequency in acPoints)
            {
                bool isMaskingRequired = masking != EffectiveMasking.CalculationResult.MaskingRule.NTE && IsMaskingRequired(rangeAC.Points, rangeBC.Points, frequency);
                var difference = CalculateDifference(rangeAC.Points, rangeBC.Points, frequency, masking);
                bool isUnacceptable = IsDifferenceUnacceptable(difference, frequency, masking);
                resultCalculations.Add(new EffectiveMasking.CalculationResult(difference, isUnacceptable, frequency, isMaskingRequired, masking, false));
            }
        }
        /// <summary>
        /// Returns the frequencies present in both lists, in AC order and without duplicates.
        /// Example: AC at 500, 1000, 2000 and bone at 1000, 2000, 4000 give 1000 and 2000.
        /// </summary>
        private static List<int> GetFrequencyViaLevel(IList<AudiometryDataPoint> acPoints, IList<AudiometryDataPoint> bcPoints)
        {
            return acPoints.SelectMany(ac => bcPoints.Where(bc => ac.Frequency == bc.Frequency).Select(pt => ac.Frequency)).Distinct().ToList();
        }
        /// <summary>
        /// SpeechRecognition uses the SRT setting. Every other test id, not only WordRecognition,
        /// uses the WR setting.
        /// </summary>
        private static double GetMaskingLevelByType(TestId id)
        {
            return id == TestId.SpeechRecognition ? ComplianceSettings.SRTMaskingExceeds : ComplianceSettings.WRMaskingExceeds;
        }
        /// <summary>
        /// Chooses between the same two test ids as GetMaskingLevelByType, falling back to the WR
        /// maximum.
        /// </summary>
        private static double GetMaxLevelByType(TestId id)
        {
            return id == TestId.SpeechRecognition ? ComplianceSettings.SRTMaxLevel : ComplianceSettings.WRMaxLevel;
        }
        /// <summary>
        /// First throws when the group has no point at the frequency. EffectiveMaskingACCheck only
        /// passes groups that were filtered to contain it.
        /// </summary>
        private static AudiometryDataPoint GetPointForStatus(IGrouping<Earside, EffectiveMasking.BinauralRange> binauralGroup, double frequency)
        {
            return binauralGroup.SelectMany(s => s.Points).First(point => point.Frequency == frequency);
        }

        /// <summary>
        /// Splits the ranges into two lists. Speech values come from SRT and WR ranges'
        /// SpeechPoints as ear, effective level, masked flag, test id and transducer. Bone values
        /// come from audiometry bone ranges as ear and effective level. Null points are dropped,
        /// which covers an SRT range wrapping a missing last scored point.
        /// </summary>
        private static void GetSpeechMaskingValuesFromState(
                                    List<EffectiveMasking.BinauralRange> states,
            out List<(Earside, double, bool, TestId, TransducerType)> speechValues,
            out List<(Earside, double)> bcValues)
        {
            speechValues = new List<(Earside, double, bool, TestId, TransducerType)>();
            bcValues = new List<(Earside, double)>();
            var speechResult = states.Where(t => t.Id == TestId.WordRecognition || t.Id == TestId.SpeechRecognition);
            var bcReseult = states.Where(t => t.TransducerType == TransducerType.Bone && t.Id == TestId.Audiometry);
            speechValues.AddRange(speechResult.SelectMany(collection => collection.SpeechPoints.Where(n => n != null)
                    .Select(details => (collection.Side, (double)(details.MaskingLevel ?? details.Level), details.IsMasked, collection.Id, collection.TransducerType))));
            bcValues.AddRange(bcReseult.SelectMany(collection => collection.Points.Where(n => n != null)
                    .Select(details => (collection.Side, details.MaskingLevel ?? details.Level))));
        }

        /// <summary>
        /// A null difference is never unacceptable. Under TE, the difference fails when it reaches
        /// MaximumTEBC. Under NTE, it fails only when the frequency has a MinMaskingLevels entry
        /// and the difference falls below it. Frequencies without an entry always pass.
        /// </summary>
        private static bool IsDifferenceUnacceptable(double? difference, int frequency,
                                                        EffectiveMasking.CalculationResult.MaskingRule masking)
        {
            if (difference == null) return false;

            if (masking == EffectiveMasking.CalculationResult.MaskingRule.TE)
                return difference >= ComplianceSettings.MaximumTEBC;

            return ComplianceSettings.MinMaskingLevels.ContainsKey(frequency) &&
                   difference < ComplianceSettings.MinMaskingLevels[frequency];
        }
        /// <summary>
        /// Masking is required when neither point is masked and the AC and bone thresholds differ
        /// by at least BCMaskingRequired. First assumes both lists contain the frequency, which the
        /// shared-frequency list ensures.
        /// </summary>
        private static bool IsMaskingRequired(
            IList<AudiometryDataPoint> acPoints,
            IList<AudiometryDataPoint> bcPoints,
            int frequency)
        {
            var acPoint = acPoints.First(l => l.Frequency == frequency);
            var bcPoint = bcPoints.First(l => l.Frequency == frequency);
            double difference = Math.Abs(acPoint.Level - bcPoint.Level);

            return !acPoint.IsMasked && !bcPoint.IsMasked && difference >= ComplianceSettings.BCMaskingRequired;
        }
        /// <summary>
        /// Returns whether the masking level exceeds the other ear's level by less than the SRT or
        /// WR minimum, together with the difference. Example: masking 50 against 20 gives 30, which
        /// is flagged if the minimum is 35. A null masking level yields a null difference and is
        /// not flagged.
        /// </summary>
        private static (bool, double?) IsSpeechMaskingBeyondThreshold(double? maskLevel, double nteLevel, TestId id)
        {
            double minLevel = id == TestId.SpeechRecognition ? ComplianceSettings.SRTMinLevel : ComplianceSettings.WRMinLevel;
            double? difference = maskLevel - nteLevel;
            if (difference < minLevel)
            {
                return (true, difference);
            }
            return (false, difference);
        }
        /// <summary>
        /// For each masked speech value, subtracts the lowest bone level on the same ear and
        /// reports when the result exceeds the SRT or WR maximum. Example: masked speech at 80 with
        /// a best same-ear bone level of 10 gives 70. Speech values on ears without bone data are
        /// skipped.
        /// </summary>
        private static List<Infraction> MaximumSpeechAboveNTE(List<EffectiveMasking.BinauralRange> states)
        {
            List<Infraction> infractions = new List<Infraction>();
            GetSpeechMaskingValuesFromState(states, out var speechValues, out var bcValues);
            foreach (var speechVal in speechValues)
            {
                var maxLevel = GetMaxLevelByType(speechVal.Item4);
                var minLevel = bcValues.Where(e => e.Item1 == speechVal.Item1).OrderBy(v => v.Item2);
                if (minLevel.Any() && speechVal.Item3)
                {
                    double difference = speechVal.Item2 - minLevel.First().Item2;
                    if (difference > maxLevel)
                    {
                        infractions.Add(new Infraction()
                        {
                            Label = $"12.3+6 {ComplianceResources.Compliance_MaximumSpeechAbove_Label}",
                            Value = string.Format(ComplianceResources.Compliance_MaximumSpeechAbove_Details, speechVal.Item1, difference.ToString("F2"))
                        });
                    }
                }
            }
            return infractions;
        }
        /// <summary>
        /// Compares every left speech value with every right one, and in each pair checks whichever
        /// side is masked against the other side's level. Both ears need speech values, or no check
        /// runs. One masked value can be reported once per opposite-ear value it fails against.
        /// </summary>
        private static List<Infraction> MinimumSpeechAboveNTE(List<EffectiveMasking.BinauralRange> states)
        {
            List<Infraction> infractions = new List<Infraction>();
            GetSpeechMaskingValuesFromState(states, out var speechValues, out var bcValues);
            List<(Earside, double, bool, TestId, TransducerType)> leftSpeechValues = speechValues
                .Where(e => e.Item1 == Earside.Left).ToList();
            List<(Earside, double, bool, TestId, TransducerType)> rightSpeechValues = speechValues
                .Where(e => e.Item1 == Earside.Right).ToList();
            if (leftSpeechValues.Any() && rightSpeechValues.Any())
            {
                foreach (var leftSpeechVal in leftSpeechValues)
                {
                    foreach (var rightSpeechVal in rightSpeechValues)
                    {
                        if (leftSpeechVal.Item3) //is masked
                        {
                            var result = IsSpeechMaskingBeyondThreshold(leftSpeechVal.Item2, rightSpeechVal.Item2, leftSpeechVal.Item4);
                            if (result.Item1)
                            {
                                infractions.Add(new Infraction()
                                {
                                    Label = "12.2+5",
                                    Value = $"Difference:{result.Item2} {leftSpeechVal.Item2}, {rightSpeechVal.Item2}, {leftSpeechVal.Item4}, {leftSpeechVal.Item5}, {rightSpeechVal.Item5}"
                                });
                            }
                        }
                        if (rightSpeechVal.Item3)
                        {
                            var result = IsSpeechMaskingBeyondThreshold(rightSpeechVal.Item2, leftSpeechVal.Item2, rightSpeechVal.Item4);
                            if (result.Item1)
                            {
                                infractions.Add(new Infraction()
                                {
                                    Label = "12.2+5",
                                    Value = $"{result.Item2} {rightSpeechVal.Item2}, {leftSpeechVal.Item2}, {rightSpeechVal.Item4}, {leftSpeechVal.Item5}, {rightSpeechVal.Item5}"
                                });
                            }
                        }
                    }
                }
            }
            return infractions;
        }
        /// <summary>
        /// Reports unmasked speech values whose level exceeds the lowest bone level on the opposite
        /// ear by at least the SRT or WR masking threshold. Example: unmasked speech at 55 against
        /// a best opposite bone level of 5 gives 50. The Any check ensures FirstOrDefault takes a
        /// real entry.
        /// </summary>
        private static List<Infraction> SpeechExceedsBest(List<EffectiveMasking.BinauralRange> states)
        {
            List<Infraction> infractions = new List<Infraction>();
            GetSpeechMaskingValuesFromState(states, out var speechValues, out var bcValues);
            foreach (var speechVal in speechValues)
            {
                var minLevel = bcValues.Where(e => e.Item1 == speechVal.Item1.Opposite()).OrderBy(v => v.Item2);
                if (minLevel.Any())
                {
                    var maskedValue = minLevel.FirstOrDefault().Item2;
                    double difference = speechVal.Item2 - maskedValue;
                    if (difference >= GetMaskingLevelByType(speechVal.Item4) && !speechVal.Item3)
                    {
                        infractions.Add(new Infraction
                        {
                            Label = $"12.1+4 {ComplianceResources.Compliance_SpeechExceedsBest_Label}",
                            Value = string.Format(ComplianceResources.Compliance_SpeechExceedsBest_Details, speechVal.Item1,
                                                                 difference.ToString("F2"), speechVal.Item5.ToString())
                        });
                    }
                }
            }
            return infractions;
        }

        /// <summary>
        /// WR variant of the speech masking check. WR ranges keep their whole collection rather
        /// than only the last scored point.
        /// </summary>
        internal bool EffectiveMaskingRules(AudiometryDataSet toneDataSet, WordRecognitionDataSet wrDataSet)
        {
            ComplianceEvent.Info = MethodBase.GetCurrentMethod().Name;
            ComplianceEvent.Category = Cores.Compliance.ComplianceEvent.Categories.EffectiveMaskingRulesWR;

            if (!Validate(toneDataSet) || !Validate(wrDataSet))
            {
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                ComplianceEvent = new AudComplianceEvent();
                return false;
            }
            List<EffectiveMasking.BinauralRange> states = new List<EffectiveMasking.BinauralRange>();

            foreach (var curveData in wrDataSet)
            {
                if (curveData.Collection.Any())
                {
                    states.Add(EffectiveMasking.LoadBinauralRange(curveData, test: TestId.WordRecognition));
                }
            }
            foreach (var curveData in toneDataSet)
            {
                if (curveData.Collection.Any())
                {
                    states.Add(EffectiveMasking.LoadBinauralRange(curveData));
                }
            }

            List<Infraction> result = EffectiveMasking.ValidateSpeechStates(states);

            // The result list replaces the event's infraction list rather than being copied item
            // by item. The event is replaced right after sending, so the list is not reused.
            ComplianceEvent.Infractions = result;

            AudComplianceControl.Current?.SendEvent(ComplianceEvent);
            ComplianceEvent = new AudComplianceEvent();
            return result.Any();
        }

        /// <summary>
        /// For each tone curve, computes the share of invalid points among points that are either
        /// valid-like or invalid, as a percentage. It reports when that share is strictly above
        /// ETDNTPureTone. Example: 3 invalid and 9 valid give 25%. Points in neither state do not
        /// count, and curves with none of either are skipped.
        /// </summary>
        internal bool ExcessiveUseOfSkip(AudiometryDataSet toneDataSet)
        {
            ComplianceEvent.Info = MethodBase.GetCurrentMethod().Name;
            ComplianceEvent.Category = Cores.Compliance.ComplianceEvent.Categories.ExcessiveUseOfSkipTone;

            if (!Validate(toneDataSet))
            {
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                ComplianceEvent = new AudComplianceEvent();
                return false;
            }
            foreach (var collection in toneDataSet)
            {
                double valid = collection.Collection.Where(s => s.Status.IsLikeValid()).Count();
                double invalid = collection.Collection.Where(s => s.Status.IsInvalid()).Count();
                if (invalid + valid != 0)
                {
                    var result = (invalid / (valid + invalid)) * 100;
                    if (result > ComplianceSettings.ETDNTPureTone)
                    {
                        ComplianceEvent.Infractions.Add(new Infraction
                        {
                            Label = $"8 {ComplianceResources.Compliance_ExcessiveUseOfSkip_Label}",
                            Value = string.Format(ComplianceResources.Compliance_ExcessiveUseOfSkip_Details, result.ToString("F2"), 
                                                                        collection.Earside, collection.TransducerData.Transducer.Type)
                        });
                    }
                }
            }
            AudComplianceControl.Current?.SendEvent(ComplianceEvent);
            bool hasInfractions = ComplianceEvent.Infractions.Any();
            ComplianceEvent = new AudComplianceEvent();
            return hasInfractions;
        }

        /// <summary>
        /// Same ratio as the tone variant, applied to SRT curves against ETDNTSpeech.
        /// </summary>
        internal bool ExcessiveUseOfSkip(SpeechRecognitionDataSet srtDataSet)
        {
            ComplianceEvent.Info = MethodBase.GetCurrentMethod().Name;
            ComplianceEvent.Category = Cores.Compliance.ComplianceEvent.Categories.ExcessiveUseOfSkipSRT;

            if (!Validate(srtDataSet))
            {
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                ComplianceEvent = new AudComplianceEvent();
                return false;
            }

            foreach (var collection in srtDataSet)
            {
                double valid = collection.Collection.Where(s => s.Status.IsLikeValid()).Count();
                double invalid = collection.Collection.Where(s => s.Status.IsInvalid()).Count();
                if (invalid + valid != 0)
                {
                    var result = (invalid / (valid + invalid)) * 100;
                    if (result > ComplianceSettings.ETDNTSpeech)
                    {
                        ComplianceEvent.Infractions.Add(new Infraction
                        {
                            Label = $"9 {ComplianceResources.Compliance_ExcessiveUseOfSkip_Label}",
                            Value = string.Format(ComplianceResources.Compliance_ExcessiveUseOfSkip_Details, result.ToString("F2"), collection.Earside, collection.TransducerData.Transducer.Type)
                        });
                    }
                }
            }
            AudComplianceControl.Current?.SendEvent(ComplianceEvent);
            bool hasInfractions = ComplianceEvent.Infractions.Any();
            ComplianceEvent = new AudComplianceEvent();
            return hasInfractions;
        }

        /// <summary>
        /// Same ratio applied to WR curves. It shares the ETDNTSpeech threshold and the "9" label
        /// with the SRT variant.
        /// </summary>
        internal bool ExcessiveUseOfSkip(WordRecognitionDataSet wrDataSet)
        {
            ComplianceEvent.Info = MethodBase.GetCurrentMethod().Name;
            ComplianceEvent.Category = Cores.Compliance.ComplianceEvent.Categories.ExcessiveUseOfSkipWR;

            if (!Validate(wrDataSet))
            {
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                ComplianceEvent = new AudComplianceEvent();
                return false;
            }
            foreach (var collection in wrDataSet)
            {
                double valid = collection.Collection.Where(s => s.Status.IsLikeValid()).Count();
                double invalid = collection.Collection.Where(s => s.Status.IsInvalid()).Count();
                if (invalid + valid != 0)
                {
                    var result = (invalid / (valid + invalid)) * 100;
                    if (result > ComplianceSettings.ETDNTSpeech)
                    {
                        ComplianceEvent.Infractions.Add(new Infraction
                        {
                            Label = $"9 {ComplianceResources.Compliance_ExcessiveUseOfSkip_Label}",
                            Value = string.Format(ComplianceResources.Compliance_ExcessiveUseOfSkip_Details, result.ToString("F2"), collection.Earside, collection.TransducerData.Transducer.Type)
                        });
                    }
                }
            }
            AudComplianceControl.Current?.SendEvent(ComplianceEvent);
            bool hasInfractions = ComplianceEvent.Infractions.Any();
            ComplianceEvent = new AudComplianceEvent();
            return hasInfractions;
        }

        internal bool MinimumPlayingTime(SpeechRecognitionDataSet srtDataSet)
        {
            if (!Validate(srtDataSet))
            {
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                ComplianceEvent = new AudComplianceEvent();
                return false;
            }

            return false;
        }

        /// <summary>
        /// Converts curves into BinauralRange records and combines the per-rule validators into
        /// infraction lists. The helper checks it calls are private static members of the enclosing
        /// class.
        /// </summary>
        internal class EffectiveMasking
        {
            /// <summary>
            /// Tone ranges fill Points from the curve collection and leave SpeechPoints unset.
            /// </summary>
            internal static BinauralRange LoadBinauralRange(AudiometryCurveData curveData)
            {
                return new BinauralRange
                {
                    Id = TestId.Audiometry,
                    TransducerType = curveData.TransducerData.Type,
                    Side = curveData.Earside,
                    Points = curveData.Collection,
                    SubType = curveData.TransducerData.Transducer.SubType
                };
            }

            /// <summary>
            /// Speech ranges fill SpeechPoints and leave Points unset. SRT keeps only the last
            /// scored point, which may be null and is filtered out later. Any other test id keeps
            /// the whole collection.
            /// </summary>
            internal static BinauralRange LoadBinauralRange(SpeechCurveData curveData, TestId test = TestId.SpeechRecognition)
            {
                var range = new BinauralRange
                {
                    Id = test,
                    TransducerType = curveData.TransducerData.Type,
                    Side = curveData.Earside
                };
                if (test != TestId.SpeechRecognition)
                {
                    range.SpeechPoints = curveData.Collection;
                }
                else
                {
                    range.SpeechPoints = new AsyncObservableCollection<SpeechDataPoint> { curveData.LastScoredDataPoint };
                }
                range.SubType = curveData.TransducerData.Transducer.SubType;
                return range;
            }

            /// <summary>
            /// Infractions are concatenated in a fixed order: speech above best, then minimum, then
            /// maximum.
            /// </summary>
            internal static List<Infraction> ValidateSpeechStates(List<BinauralRange> states)
            {
                List<Infraction> results = new List<Infraction>();

                List<Infraction> speechExceedsBest = SpeechExceedsBest(states);
                List<Infraction> minimumSpeechAboveNTE = MinimumSpeechAboveNTE(states);
                List<Infraction> maximumSpeechAboveNTE = MaximumSpeechAboveNTE(states);

                results.AddRange(speechExceedsBest);
                results.AddRange(minimumSpeechAboveNTE);
                results.AddRange(maximumSpeechAboveNTE);

                return results;
            }
            /// <summary>
            /// Validate all states and create collection of infractions based on the conditions of the states.
            /// </summary>
            /// <param name="states">All binaural information from the test</param>
            internal static List<(ComplianceEvent.Categories, string, string)> ValidateStates(List<BinauralRange> states)
            {
                var infractions = new List<(ComplianceEvent.Categories, string, string)>();
                var toneACMaskingAboveNTE = new List<ACMaskingResult>();
                var toneACMasking = new List<ACMaskingResult>();
                var calculationResults = new List<CalculationResult>();

                if (states.Any(i => i.TransducerType == TransducerType.AC))
                {
                    toneACMaskingAboveNTE = ACMaskingAboveNTE(states.Where(t => t.TransducerType == TransducerType.AC).ToList());
                    toneACMasking = EffectiveMaskingACCheck(states.Where(t => t.TransducerType == TransducerType.AC).ToList());
                }

                if (states.Any(i => i.TransducerType == TransducerType.Bone))
                {
                    calculationResults = EffectiveMaskingBCCheck(states);
                }

                foreach (var result in toneACMaskingAboveNTE)
                {
                    infractions.Add((default, $"10.1+2 {ComplianceResources.Compliance_ACMaskingBeyondNTE_Label}",
                        $"{result.Frequency.ToString("F2")}, {result.Delta.ToString("F2")} 10.1+2"));
                }

                foreach (var rule in toneACMasking)
                {
                    if (rule.BeyondRange)
                    {
                        infractions.Add((default,
                            $"10.3+4 {ComplianceResources.Compliance_EffectiveMaskingACCheck_Label}",
                            string.Format(ComplianceResources.Compliance_EffectiveMaskingACCheck_Details,
                            rule.Delta.ToString("F2"), rule.Frequency, rule.SubType.ToString())));
                    }
                }
                foreach (var rule in calculationResults)
                {
                    if (rule.IsDifferenceUnacceptable)
                    {
                        // Difference.Value cannot throw here, because IsDifferenceUnacceptable
                        // returns true only for a non-null difference.
                        infractions.Add((default,
                            $"11.2+ {ComplianceResources.Compliance_EffectiveMaskingBCCheck_Label}",
                            string.Format(ComplianceResources.Compliance_EffectiveMaskingBCCheck_Details, rule.Difference.Value.ToString("F2"), rule.Frequency)));
                    }
                }
                foreach (var rule in calculationResults)
                {
                    if (rule.RequireMasking)
                    {
                        // A result can be both unacceptable and require masking, so one frequency
                        // may produce both an 11.2+ and an 11.1 entry.
                        infractions.Add((default,
                            $"11.1 {ComplianceResources.Compliance_EffectiveMaskingBCCheck_Label}",
                            string.Format(ComplianceResources.Compliance_EffectiveMaskingBCRequireMasking_Details, rule.IsSameSide.ToString(), rule.Difference?.ToString("F2") ?? "-", rule.Frequency)));
                    }
                }
                return infractions;
            }

            /// <summary>
            /// Holds one frequency's AC-to-bone comparison. IsSameSide stores the TE or NTE rule
            /// rather than a boolean.
            /// </summary>
            public class CalculationResult
            {
                public CalculationResult(double? difference, bool isDifferenceUnacceptable, int frequency,
                    bool requireMasking, MaskingRule sameSide, bool hasMasking)
                {
                    HasMasking = hasMasking;
                    Difference = difference;
                    Frequency = frequency;
                    IsDifferenceUnacceptable = isDifferenceUnacceptable;
                    RequireMasking = requireMasking;
                    IsSameSide = sameSide;
                }

                public double? Difference { get; set; }
                public int Frequency { get; set; }
                public bool HasMasking { get; set; }
                public bool IsDifferenceUnacceptable { get; set; }
                public MaskingRule IsSameSide { get; set; }
                public bool RequireMasking { get; set; }

                public enum MaskingRule
                {
                    TE,
                    NTE
                }
            }

            /// <summary>
            /// A tone range uses Points and a speech range uses SpeechPoints. Id distinguishes the
            /// two kinds, which GetSpeechMaskingValuesFromState relies on.
            /// </summary>
            internal class BinauralRange
            {
                public IList<AudiometryDataPoint> Points { get; set; }
                public Earside Side { get; set; }

                public IList<SpeechDataPoint> SpeechPoints { get; internal set; }

                public TestId Id { get; internal set; }
                public TransducerSubType SubType { get; set; }
                /// <summary>
                /// TransducerType is either AC or BC
                /// </summary>
                public TransducerType TransducerType { get; set; }
            }
        }

        /// <summary>
        /// BeyondRange is only set by EffectiveMaskingACCheck. Results from ACMaskingAboveNTE leave
        /// it false and SubType at its default.
        /// </summary>
        private class ACMaskingResult
        {
            public bool BeyondRange { get; set; }
            public double Delta { get; set; }
            public int Frequency { get; set; }
            public TransducerSubType SubType { get; set; }
        }
    }
}
