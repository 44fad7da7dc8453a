/*
 * Converts between hearing-instrument-test XML and in-memory test curves, in both directions. On
 * reading, GetDataSet finds the HearingInstrumentTest element, and GetHitDataSet sends each known
 * child element to a type-specific converter, grouping the results into one HitDataSet per TestId.
 * On writing, GenerateXml(ISession) walks the session's data sets in a fixed order of tests and
 * hands each curve to the matching GenerateXml overload, which writes a shared
 * MeasurementConditions block and a capped number of points. Reader and writer share element names
 * and the scaling rules (battery current ×100/÷100, voltage and impedance ×1000), so a change to
 * one side usually needs the same change on the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Common.Data.Common;
using Common.Data.Hit.AttackRelease;
using Common.Data.Hit.BatteryCurrent;
using Common.Data.Hit.Common;
using Common.Data.Hit.EquivInputNoise;
using Common.Data.Hit.InputOutput;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;

namespace NoahData
{
    /// <summary>
    /// Stateless extension and helper methods; everything passes through parameters and return
    /// values, so calls can happen in any order.
    /// </summary>
    internal static class HitDataSetConverter
    {
        // Constants
        private const string s_Undefined = "Undefined";
        private const string s_User1 = "User1";

        /// <summary>
        /// Element name used both when reading conditions and when writing them, which keeps the
        /// two sides in step.
        /// </summary>
        private const string s_MeasurementConditions = "MeasurementConditions";

        /// <summary>
        /// Sentinel for a missing value. Readers compare parsed values against it, and several of
        /// them pass it as the Convert default, so an absent element and an explicit -32767 lead to
        /// the same skipped point or rejected curve.
        /// </summary>
        private const int NoahUndefined = -32767;

        /// <summary>
        /// Scans only direct children and converts the first HearingInstrumentTest element found;
        /// later ones are ignored. Returns null, not an empty sequence, when there is none, so
        /// callers must check for null.
        /// </summary>
        public static IEnumerable<IDataSet> GetDataSet(XElement xElement)
        {
            foreach (var node in xElement.Nodes())
            {
                if (node is XElement child &&
                    child.Name.LocalName == "HearingInstrumentTest")
                {
                    // Returning inside the loop ends the scan at the first match.
                    return GetHitDataSet(child);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the list of data sets, one per TestId, in the order each test first appears.
        /// Element names not listed in the switch are skipped silently. A converter result is kept
        /// only if it is non-null and has at least one point; the attack/release case counts
        /// AttackPoints instead.
        /// </summary>
        private static IEnumerable<IDataSet> GetHitDataSet(XElement xElement)
        {
            var retVal = new List<IDataSet>();

            // Finds or creates the HitDataSet for testId, so two SaturationResponse elements end
            // up as two curves in one Ospl90 set rather than as two sets.
            void _AddData(TestId testId, IHitCurveData data)
            {
                // Entries in retVal are always HitDataSet instances created just below, so the
                // cast does not yield null for an existing match.
                var hitDataSet = retVal.FirstOrDefault(@as => @as.TestId == testId) as HitDataSet;
                if (hitDataSet == null)
                {
                    hitDataSet = new HitDataSet(testId);
                    retVal.Add(hitDataSet);
                }

                hitDataSet.Add(data);
            }

            foreach (var node in xElement.Nodes())
            {
                if (node is XElement child)
                {
                    var elementName = child.Name.LocalName;

                    switch (elementName)
                    {
                        case "SaturationResponse":
                            {
                                var hitDataCurve = ConvertToHitCurveData(child);
                                if (hitDataCurve == null ||
                                    !(hitDataCurve.Points?.Length > 0))
                                {
                                    // Inside a switch, continue goes on to the next XML node of
                                    // the foreach, so an empty or unparseable curve is dropped
                                    // without adding anything.
                                    continue;
                                }

                                // SaturationResponse is stored under the Ospl90 test id;
                                // GenerateXml maps it back through testId.ToElementName().
                                _AddData(TestId.Ospl90, hitDataCurve);
                            }
                            break;

                        case "FullOnGain":
                            {
                                var hitDataCurve = ConvertToHitCurveData(child);
                                if (hitDataCurve == null ||
                                    !(hitDataCurve.Points?.Length > 0))
                                {
                                    continue;
                                }

                                _AddData(TestId.FullOnGain, hitDataCurve);
                            }
                            break;
                        case "FrequencyResponse":
                            {
                                var frequencyResponseCurveData = ConvertToFrequencyResponseCurveData(child);
                                if (frequencyResponseCurveData == null ||
                                    !(frequencyResponseCurveData.Points?.Length > 0))
                                {
                                    continue;
                                }

                                _AddData(TestId.FrequencyResponse, frequencyResponseCurveData);
                            }
                            break;

                        case "BatteryMeasurement":
                            {
                                var batteryCurveData = ConvertToBatteryCurrentCurveData(child);
                                if (batteryCurveData == null ||
                                    !(batteryCurveData.Points?.Length > 0))
                                {
                                    continue;
                                }

                                _AddData(TestId.BatteryCurrent, batteryCurveData);
                            }
                            break;

                        case "SecondThirdHarmonicDistortion":
                            {
                                // One XML element gives a list of curves, one per distortion
                                // measurement frequency, and each is filtered and added on its
                                // own.
                                var harmonicDistortionCurveDataCollection = ConvertToHarmonicDistortionCurveData(child);
                                if (harmonicDistortionCurveDataCollection == null)
                                {
                                    continue;
                                }

                                foreach (var harmonicDistortionCurveData in harmonicDistortionCurveDataCollection)
                                {
                                    if (harmonicDistortionCurveData != null &&
                                        harmonicDistortionCurveData.Points?.Length > 0)
                                    {
                                        _AddData(TestId.HarmonicDistortion, harmonicDistortionCurveData);
                                    }
                                }
                            }
                            // Ends with continue instead of break; either way control goes to the
                            // next node, because nothing follows the switch in the loop body.
                            continue;

                        case "EquivalentInputNoiseMeasurement":
                            {
                                var equivInputNoiseCurveData = ConvertToEquivInputNoiseCurveData(child);
                                if (equivInputNoiseCurveData == null ||
                                    !(equivInputNoiseCurveData.Points?.Length > 0))
                                {
                                    continue;
                                }

                                _AddData(TestId.EquivalentInputNoise, equivInputNoiseCurveData);
                            }
                            break;

                        case "InputOutput":
                            {
                                var inputOutputCurveData = ConvertToInputOutputCurveData(child);
                                if (inputOutputCurveData == null ||
                                    !(inputOutputCurveData.Points?.Length > 0))
                                {
                                    continue;
                                }

                                _AddData(TestId.InputOutput, inputOutputCurveData);
                            }
                            break;

                        case "AttackRecoverCurve":
                            {
                                // Returns null if the level step, either resolution, or either
                                // result time is missing, so a partly valid element gives no curve
                                // at all.
                                var attackReleaseCurveData = ConvertToAttackReleaseCurveData(child);
                                if (attackReleaseCurveData == null ||
                                    !(attackReleaseCurveData.AttackPoints?.Count > 0))
                                {
                                    continue;
                                }

                                _AddData(TestId.AttackRelease, attackReleaseCurveData);
                            }
                            break;

                        case "InductionCoil":
                            {
                                // Induction coil curves use the same generic probe-curve parsing
                                // as saturation response and full-on gain.
                                var hitDataCurve = ConvertToHitCurveData(child);
                                if (hitDataCurve != null &&
                                    hitDataCurve.Points?.Length > 0)
                                {
                                    _AddData(TestId.InductionCoil, hitDataCurve);
                                }
                            }
                            break;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Turns each Point child into a separate HarmonicDistortionCurveData. Each curve holds up
        /// to three probe points (fundamental, 2nd and 3rd harmonic) and its own copy of the
        /// conditions with that point's frequency and level filled in.
        /// </summary>
        private static IList<Common.Data.Hit.HarmonicDistortion.HarmonicDistortionCurveData> ConvertToHarmonicDistortionCurveData(XElement xNode)
        {
            // Conditions are parsed once and cloned per point below, so setting Frequency and
            // Level on one curve does not change the others.
            var graphConditions = ConvertToCurveDataConditions(xNode.NoahHitElement(s_MeasurementConditions));

            var retVal = new List<Common.Data.Hit.HarmonicDistortion.HarmonicDistortionCurveData>();
            foreach (var child in xNode.NoahHitElements("Point"))
            {
                // Frequency defaults to 0 rather than to the sentinel, so a Point without
                // Frequency is not skipped here; it yields probe points at 0 Hz.
                var frequency = child.NoahHitElement("Frequency").Convert(0);
                var level = child.NoahHitElement("Input").Convert(0.0d);
                if (frequency != NoahUndefined)
                {
                    var curveDataCondition = (HitDataConditions)graphConditions.Clone();
                    var curveData = new Common.Data.Hit.HarmonicDistortion.HarmonicDistortionCurveData
                    {
                        Conditions = curveDataCondition,
                        Frequency = frequency,
                        Level = level
                    };
                    // Stored both on the curve and on its cloned conditions; the writer reads the
                    // curve's Frequency but the conditions' Level for the Input element.
                    curveDataCondition.Frequency = frequency;
                    curveDataCondition.Level = level;

                    var points = new List<ProbePoint>();
                    var fx1Element = child.NoahHitElement("Fx1");
                    if (fx1Element != null)
                    {
                        // Harmonic outputs go in the Output slot with Input fixed at 0. Example:
                        // frequency 500 with Fx1, Fx2 and Fx3 present gives points at 500, 1000
                        // and 1500 Hz.
                        points.Add(new ProbePoint(frequency, 0.0d, fx1Element.Convert(0d)));
                    }

                    var fx2Element = child.NoahHitElement("Fx2");
                    if (fx2Element != null)
                    {
                        // A missing Fx1 shifts this point to index 0, so the writer's fixed index
                        // order relies on Fx1 being present whenever Fx2 or Fx3 is.
                        points.Add(new ProbePoint(frequency * 2, 0.0d, fx2Element.Convert(0d)));
                    }

                    var fx3Element = child.NoahHitElement("Fx3");
                    if (fx3Element != null)
                    {
                        points.Add(new ProbePoint(frequency * 3, 0.0d, fx3Element.Convert(0d)));
                    }

                    if (points.Any())
                    {
                        curveData.Points = points.ToArray();
                    }

                    var thirdHdElement = child.NoahHitElement("ThirdHD");
                    // A curve is kept only when it has at least one harmonic point and a ThirdHD
                    // element; otherwise the Points assigned above are discarded with it.
                    if (points.Any() &&
                        thirdHdElement != null)
                    {
                        curveData.Thd = thirdHdElement.Convert(0.0d);
                        retVal.Add(curveData);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Reads a step-response measurement with separate attack and release curves. Sample times
        /// are rebuilt from each curve's Resolution, because the XML stores only output levels.
        /// </summary>
        private static AttackReleaseCurveData ConvertToAttackReleaseCurveData(XElement xNode)
        {
            // A nullable default lets an absent LevelStep be told apart from a present one; both
            // absence and the sentinel reject the curve.
            var levelStep = xNode.NoahHitElement("LevelStep").Convert((double?)null);
            if (!levelStep.HasValue ||
                levelStep == NoahUndefined)
            {
                return null;
            }

            var hitDataCurve = new AttackReleaseCurveData
            {
                Conditions = ConvertToCurveDataConditions(xNode.NoahHitElement(s_MeasurementConditions)),
                LevelStep = levelStep.Value
            };

            // Attack-Curve
            var xTempElement = xNode.NoahHitElement("AttackCurve");
            // Resolution is the time step between samples; without it no time axis can be built,
            // so the whole curve is rejected.
            var resolution = xTempElement.NoahHitElement("Resolution").Convert(NoahUndefined);
            if (resolution == NoahUndefined)
            {
                return null;
            }

            var timeSample = 0.0d;
            foreach (var pointElement in xTempElement.NoahHitElement("Curve").NoahHitElements("Output"))
            {
                // Sentinel outputs are skipped and do not advance the time. Example: resolution 2
                // with outputs 80, -32767, 75 gives points (0, 80) and (2, 75).
                var value = pointElement.Convert((double)NoahUndefined);
                if (value != NoahUndefined)
                {
                    var attackReleasePoint = new AttackReleasePoint(timeSample, value);
                    hitDataCurve.AttackPoints.Add(attackReleasePoint);
                    timeSample += resolution;
                }
            }

            // The measured attack time comes from Result; it is validated only after PreDelay is
            // read, but a sentinel value still rejects the whole curve.
            hitDataCurve.AttackTime = xTempElement.NoahHitElement("Result").Convert(NoahUndefined);
            // PreDelay is optional; when the conversion chain yields null the start time becomes
            // 0.
            hitDataCurve.AttackStartTime = xTempElement.NoahHitElement("PreDelay").Convert(0).CheckDefault() ?? 0;
            if (hitDataCurve.AttackTime == NoahUndefined)
            {
                return null;
            }

            // Release-Curve
            var element = xNode.NoahHitElement("ReleaseCurve");
            // The release curve is parsed the same way as the attack curve; a failure here also
            // discards the attack data already parsed.
            resolution = element.NoahHitElement("Resolution").Convert(NoahUndefined);
            if (resolution == NoahUndefined)
            {
                return null;
            }

            // The time axis restarts at 0 for the release curve instead of continuing from the
            // attack curve.
            timeSample = 0.0d;
            foreach (var pointElement in element.NoahHitElement("Curve").NoahHitElements("Output"))
            {
                var value = pointElement.Convert((double)NoahUndefined);
                if (value != NoahUndefined)
                {
                    var attackReleasePoint = new AttackReleasePoint(timeSample, value);
                    hitDataCurve.ReleasePoints.Add(attackReleasePoint);
                    timeSample += resolution;
                }
            }

            hitDataCurve.ReleaseTime = element.NoahHitElement("Result").Convert(NoahUndefined);
            hitDataCurve.ReleaseStartTime = element.NoahHitElement("PreDelay").Convert(0).CheckDefault() ?? 0.0d;
            if (hitDataCurve.ReleaseTime == NoahUndefined)
            {
                return null;
            }

            return hitDataCurve;
        }

        /// <summary>
        /// Reads an input/output curve. All points share the curve's Frequency, read once before
        /// the loop after the conditions are assigned, because the XML points carry only input and
        /// output levels.
        /// </summary>
        private static InputOutputCurveData ConvertToInputOutputCurveData(XElement xNode)
        {
            // Create new HitData instance with defaults.
            var hitDataCurve = new InputOutputCurveData
            {
                Conditions = ConvertToCurveDataConditions(xNode.NoahHitElement(s_MeasurementConditions))
            };

            // Import the level points.
            var frequency = hitDataCurve.Frequency;

            List<ProbePoint> points = null;
            foreach (var pointElement in xNode.NoahHitElements("Point"))
            {
                // Missing Input or Output defaults to 0.0, not the sentinel, so only an explicit
                // -32767 causes a point to be skipped.
                var input = pointElement.NoahHitElement("Input").Convert(0.0d);
                var output = pointElement.NoahHitElement("Output").Convert(0.0d);

                if ((input != NoahUndefined) &&
                    (output != NoahUndefined))
                {
                    var probePoint = new ProbePoint(frequency, input, output);
                    // The list is created lazily, so a null list means no valid point was found.
                    if (points == null)
                    {
                        points = new List<ProbePoint>();
                    }

                    points.Add(probePoint);
                }
            }

            if (points == null)
            {
                // No valid point means no curve, and the caller then drops the element.
                return null;
            }

            hitDataCurve.Points = points.ToArray();

            return hitDataCurve;
        }

        /// <summary>
        /// Reads equivalent input noise: per-frequency points plus one overall
        /// EquivalentRootMeanSquare value. A point is taken only when Frequency is present and not
        /// the sentinel; Input and Output fall back to 0.
        /// </summary>
        private static EquivInputNoiseCurveData ConvertToEquivInputNoiseCurveData(XElement xNode)
        {
            var hitDataCurve = new EquivInputNoiseCurveData
            {
                Conditions = ConvertToCurveDataConditions(xNode.NoahHitElement(s_MeasurementConditions))
            };

            List<ProbePoint> points = null;

            foreach (var pointElement in xNode.NoahHitElements("Point"))
            {
                var frequency = pointElement.NoahHitElement("Frequency").Convert(NoahUndefined);
                if (frequency != NoahUndefined)
                {
                    var probePoint = new ProbePoint(frequency, pointElement.NoahHitElement("Input").Convert(0.0d).CheckDefault() ?? 0.0d,
                                                    pointElement.NoahHitElement("Output").Convert(0.0d).CheckDefault() ?? 0.0d);
                    if (points == null)
                    {
                        points = new List<ProbePoint>();
                    }

                    points.Add(probePoint);
                }
            }

            // Points may stay null here if the element has no valid point but does have an RMS
            // value; GetHitDataSet then drops that curve because it requires points.
            hitDataCurve.Points = (points == null) ? null : points.ToArray();

            var equivalentRms = xNode.NoahHitElement("EquivalentRootMeanSquare");
            // Returns null only when both the points and the RMS element are missing; either one
            // alone keeps the curve at this stage.
            if ((points == null || !points.Any()) &&
                equivalentRms == null)
            {
                return null;
            }

            hitDataCurve.EquivNoise = equivalentRms.Convert(0.0d);

            return hitDataCurve;
        }

        /// <summary>
        /// Reads battery current per frequency. Conditions come from BatteryConditions instead of
        /// MeasurementConditions, and points come from BatteryCurve elements instead of Point.
        /// </summary>
        private static BatteryCurrentCurveData ConvertToBatteryCurrentCurveData(XElement xNode)
        {
            var hitDataCurve = new BatteryCurrentCurveData
            {
                Conditions = ConvertToCurveDataConditions(xNode.NoahHitElement("BatteryConditions"))
            };

            List<ProbePoint> points = null;
            foreach (var pointElement in xNode.NoahHitElements("BatteryCurve"))
            {
                var frequency = pointElement.NoahHitElement("Frequency").Convert(NoahUndefined);
                var current = pointElement.NoahHitElement("Current").Convert((double)NoahUndefined);
                // Both values default to the sentinel, so a missing Frequency or Current drops
                // that point.
                if ((frequency != NoahUndefined) &&
                    (current != NoahUndefined))
                {
                    // Current is stored in Output divided by 100 with Input 0. Example: Current
                    // 125 becomes Output 1.25; ToBatteryXml multiplies by 100 to give back 125.
                    var probePoint = new ProbePoint(frequency, 0.0d, current / 100.0d);
                    if (points == null)
                    {
                        points = new List<ProbePoint>();
                    }

                    points.Add(probePoint);
                }
            }

            if (points == null)
            {
                return null;
            }

            hitDataCurve.Points = points.ToArray();

            return hitDataCurve;
        }

        /// <summary>
        /// Fills curveData.Points from Point children and reports whether any valid point was
        /// found. On false, curveData is left unchanged and the callers return null. Shared by the
        /// frequency-response and generic probe-curve readers.
        /// </summary>
        private static bool PopulateHitProbeCurveData(HitProbeCurveData curveData, XElement xNode)
        {
            List<ProbePoint> points = null;
            foreach (var pointElement in xNode.NoahHitElements("Point"))
            {
                // Frequency must be greater than 0, so a missing Frequency (default 0), a negative
                // value or the sentinel all skip the point.
                var frequency = pointElement.NoahHitElement("Frequency").Convert(0);
                var input = pointElement.NoahHitElement("Input").Convert(0.0d).CheckDefault() ?? 0.0;
                // Output defaults to the sentinel, so a point without Output is skipped; Input is
                // optional and falls back to 0.
                var output = pointElement.NoahHitElement("Output").Convert((double)NoahUndefined);

                if ((frequency > 0) && (output != NoahUndefined))
                {
                    var probePoint = new ProbePoint(frequency, input, output);
                    if (points == null)
                    {
                        points = new List<ProbePoint>();
                    }

                    points.Add(probePoint);
                }
            }

            if (points == null)
            {
                return false;
            }

            curveData.Points = points.ToArray();
            return true;
        }

        /// <summary>
        /// Same parsing as ConvertToHitCurveData, but builds the frequency-response subtype so that
        /// GenerateXml can select it by type.
        /// </summary>
        private static Common.Data.Hit.FrequencyResponse.FrequencyResponseCurveData ConvertToFrequencyResponseCurveData(XElement xNode)
        {
            var hitDataCurve = new Common.Data.Hit.FrequencyResponse.FrequencyResponseCurveData
            {
                Conditions = ConvertToCurveDataConditions(xNode.NoahHitElement(s_MeasurementConditions))
            };

            if (!PopulateHitProbeCurveData(hitDataCurve, xNode))
            {
                return null;
            }

            return hitDataCurve;
        }

        /// <summary>
        /// Generic probe-curve reader used for saturation response, full-on gain and induction
        /// coil.
        /// </summary>
        private static HitProbeCurveData ConvertToHitCurveData(XElement xNode)
        {
            var hitDataCurve = new HitProbeCurveData
            {
                Conditions = ConvertToCurveDataConditions(xNode.NoahHitElement(s_MeasurementConditions))
            };

            if (!PopulateHitProbeCurveData(hitDataCurve, xNode))
            {
                return null;
            }

            return hitDataCurve;
        }

        /// <summary>
        /// Maps a conditions element to HitDataConditions. Frequency and Level use nullable
        /// defaults, so an absent element leaves them null, and the writer then omits SignalLevel
        /// and SignalFrequency.
        /// </summary>
        private static HitDataConditions ConvertToCurveDataConditions(XElement noahElement)
        {
            return new HitDataConditions
            {
                SignalType = noahElement.NoahHitElement("SignalType").ToSignalHit(),
                OutputType = noahElement.NoahHitElement("SignalOutput").ToOutputHit(),
                Frequency = noahElement.NoahHitElement("SignalFrequency").Convert((int?)null).CheckDefault(),
                Level = noahElement.NoahHitElement("SignalLevel").Convert((double?)null).CheckDefault()
            };
        }

        /// <summary>
        /// Builds the XML document for a session: a root with a Version attribute and one
        /// HearingInstrumentTest child holding one element per written curve. Tests appear in the
        /// fixed order of the calls below, whatever order the session has.
        /// </summary>
        public static NoahHitXElement GenerateXml(ISession session)
        {
            var standardXml = new NoahHitXElement("HIMSAHitStandard");
            standardXml.SetAttributeValue("Version", ModuleId.Hit.ToNoahFormat(false));
            var hitXml = new NoahHitXElement("HearingInstrumentTest");
            standardXml.Add(hitXml);

            // Writes curves of type CurveDataT from the first data set with testId. At most max
            // elements are written (default 2), counting only curves that produce a non-null
            // element; curves of other types are skipped without counting.
            void _AddCurve<CurveDataT>(TestId testId, Func<CurveDataT, TestId, NoahHitXElement> generate, int max = 2)
            {
                var cnt = 0;
                if (session.FirstOrDefault(n => n.TestId == testId) is HitDataSet hitDataSet)
                {
                    foreach (var curveData in hitDataSet)
                    {
                        if (curveData is CurveDataT typedCurveData)
                        {
                            var xNode = generate(typedCurveData, testId);
                            if (xNode != null)
                            {
                                hitXml.Add(xNode);
                                // Example: with three valid curves and max 2, the third is never
                                // written.
                                if (++cnt >= max)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // Unlike _AddCurve, gathers every matching curve and lets the generator write them all
            // into a single element, as harmonic distortion stores all frequencies under one
            // parent.
            void _AddFrCurve<CurveDataT>(TestId testId, Func<IList<CurveDataT>, TestId, NoahHitXElement> generate)
            {
                if (session.FirstOrDefault(n => n.TestId == testId) is HitDataSet hitDataSet)
                {
                    var ls = new List<CurveDataT>();
                    foreach (var curveData in hitDataSet)
                    {
                        if (curveData is CurveDataT hitProbeCurveData)
                        {
                            ls.Add(hitProbeCurveData);
                        }
                    }

                    var noahHitXElement = generate(ls, testId);
                    if (noahHitXElement != null)
                    {
                        hitXml.Add(noahHitXElement);
                    }
                }
            }

            //AdsCurve
            _AddCurve<HitProbeCurveData>(TestId.Ospl90, GenerateXml);

            //FullOnGain
            _AddCurve<HitProbeCurveData>(TestId.FullOnGain, GenerateXml);

            //FrequencyResponse
            _AddCurve<Common.Data.Hit.FrequencyResponse.FrequencyResponseCurveData>(TestId.FrequencyResponse, (d, t) => GenerateXml((HitProbeCurveData)d, t));

            //BatteryCurrent
            _AddCurve<BatteryCurrentCurveData>(TestId.BatteryCurrent, (d, t) => GenerateXml(d, t));

            //DistortionCurve
            _AddFrCurve<Common.Data.Hit.HarmonicDistortion.HarmonicDistortionCurveData>(TestId.HarmonicDistortion, (l, t) => GenerateXml(l, t));

            //EquivalentInputNoise
            _AddCurve<EquivInputNoiseCurveData>(TestId.EquivalentInputNoise, (d, t) => GenerateXml(d, t));

            //InputOutput
            _AddCurve<InputOutputCurveData>(TestId.InputOutput, (d, t) => GenerateXml(d, t));

            //AttackReleaseCurve
            _AddCurve<AttackReleaseCurveData>(TestId.AttackRelease, (d, t) => GenerateXml(d, t));

            //InductionCoil
            _AddCurve<HitProbeCurveData>(TestId.InductionCoil, (d, t) => GenerateXml(d, t));

            return standardXml;
        }

        /// <summary>
        /// Writes the shared conditions block. SignalLevel is written only when Level is set, and
        /// SignalFrequency only when the signal type is frequency dependent and Frequency is set.
        /// The battery elements are written only when a battery pill type is known.
        /// </summary>
        public static NoahHitXElement ToXml(this HitDataConditions conditions, TestId testId)
        {
            var xNode = new NoahHitXElement(s_MeasurementConditions);

            xNode.Add(new NoahHitXElement("ManufacturerCode", SuiteProps.Configuration.NoahVendorId));
            xNode.Add(new NoahHitXElement("DevTypeCode", "1"));
            xNode.Add(new NoahHitXElement("SignalType", TypeConverter.ToXmlHit(conditions.SignalType)));
            xNode.Add(new NoahHitXElement("SignalOutput", TypeConverter.ToXml(conditions.OutputType)));
            if (conditions.Level.HasValue)
            {
                // Level is written with one decimal place.
                xNode.Add(new NoahHitXElement("SignalLevel", conditions.Level.ToFractionString(1)));
            }

            if (conditions.SignalType.IsFrequencyDependent())
            {
                if (conditions.Frequency.HasValue)
                {
                    xNode.Add(new NoahHitXElement("SignalFrequency", conditions.Frequency.Value));
                }
            }

            if (conditions.HearingAidInfo?.BatteryPill != null)
            {
                xNode.Add(new NoahHitXElement("BatteryPillType",
                                              conditions.HearingAidInfo.BatteryPill.Value.NoahName() ?? s_Undefined));
                if (conditions.HearingAidInfo?.Voltage != null)
                {
                    // Voltage is scaled by 1000 before writing; example: 1.3 becomes 1300 with up
                    // to three decimals, as in ToXmlBatteryConditions.
                    xNode.Add(new NoahHitXElement("BatteryVoltage",
                                                  TypeConverter.DoubleToString(
                                                      conditions.HearingAidInfo.Voltage.Value * 1000.0, 3)));
                }

                if ((conditions.HearingAidInfo?.BatteryPill) != null)
                {
                    // Impedance is scaled by 1000 in the same way as voltage.
                    xNode.Add(new NoahHitXElement("BatteryImpedance",
                                                TypeConverter.ToFractionString(
                                                    conditions.HearingAidInfo.BatteryPill.Value.Impedance() *
                                                    1000.0, 3)));
                }
            }

            // Written unconditionally so that every conditions block carries the coupler flag and
            // the measurement id derived from testId.
            xNode.Add(new NoahHitXElement("UseRealEarCoupler", conditions.RealEarCouplerUsed));
            xNode.Add(new NoahHitXElement("MeasurementIdentification", testId.ToMeasurementId()));

            return xNode;
        }

        /// <summary>
        /// Writes a generic probe curve as a conditions block followed by Point elements. Returns
        /// null, which _AddCurve does not count, when there are no points or the test has no
        /// element name.
        /// </summary>
        private static NoahHitXElement GenerateXml(HitProbeCurveData hitCurveData, TestId testId)
        {
            if (hitCurveData.Points == null)
            {
                return null;
            }

            var elementName = testId.ToElementName();
            if (string.IsNullOrEmpty(elementName))
            {
                return null;
            }

            var xNode = new NoahHitXElement(elementName);

            // Create the conditions element.
            xNode.Add(hitCurveData.Conditions.ToXml(testId));

            // Write the points.
            for (var i = 0; i < hitCurveData.Points.Length && i < 169; i += 1)
            {
                xNode.Add(hitCurveData.Points[i].ToXml());
            }

            return xNode;
        }

        /// <summary>
        /// Point layout shared by the probe-curve and noise writers: Frequency as stored, Input and
        /// Output with one decimal place.
        /// </summary>
        private static NoahHitXElement ToXml(this ProbePoint probePoint)
        {
            var pointElement = new NoahHitXElement("Point");
            pointElement.Add(new NoahHitXElement("Frequency", probePoint.Frequency));
            pointElement.Add(new NoahHitXElement("Input", probePoint.Input.ToFractionString(1)));
            pointElement.Add(new NoahHitXElement("Output", probePoint.Output.ToFractionString(1)));
            return pointElement;
        }

        /// <summary>
        /// Writes the attack/release curve. Only output levels are written, up to 256 per curve;
        /// the reader rebuilds the sample times from Resolution.
        /// </summary>
        private static NoahHitXElement GenerateXml(AttackReleaseCurveData hitDataCurve, TestId testId)
        {
            if (hitDataCurve.AttackPoints == null)
            {
                return null;
            }

            var elementName = testId.ToElementName();
            if (string.IsNullOrEmpty(elementName))
            {
                return null;
            }

            var xNode = new NoahHitXElement(elementName);

            // Create the conditions element.
            xNode.Add(hitDataCurve.Conditions.ToXml(testId));

            // LevelStep is always written as the constant 35.0; the curve's own LevelStep value is
            // not used here.
            xNode.Add(new NoahHitXElement("LevelStep", 35.0d.DoubleToString(1)));

            // Attack-Curve
            var xTempElement = new NoahHitXElement("AttackCurve");
            xNode.Add(xTempElement);

            var curveElement = new NoahHitXElement("Curve");
            xTempElement.Add(curveElement);

            var iPoint = 0;
            foreach (var point in hitDataCurve.AttackPoints)
            {
                curveElement.Add(new NoahHitXElement("Output", point.Output.ToFractionString(1)));
                // Counts written samples and stops after 256.
                if (++iPoint >= 256)
                {
                    break;
                }
            }

            // Times are cast to int, which drops any fractional part. Resolution comes from
            // AttackResolution, not from the spacing of the stored points.
            xTempElement.Add(new NoahHitXElement("Result", (int)hitDataCurve.AttackTime));
            xTempElement.Add(new NoahHitXElement("Resolution", (int)hitDataCurve.AttackResolution));
            xTempElement.Add(new NoahHitXElement("PreDelay", (int)hitDataCurve.AttackStartTime));

            // Release-Curve
            xTempElement = new NoahHitXElement("ReleaseCurve");
            xNode.Add(xTempElement);

            curveElement = new NoahHitXElement("Curve");
            xTempElement.Add(curveElement);

            iPoint = 0;
            foreach (var point in hitDataCurve.ReleasePoints)
            {
                curveElement.Add(new NoahHitXElement("Output", point.Output.ToFractionString(1)));
                if (++iPoint >= 256)
                {
                    break;
                }
            }

            // The release section follows the same layout as the attack section, with its own
            // resolution and pre-delay.
            xTempElement.Add(new NoahHitXElement("Result", (int)hitDataCurve.ReleaseTime));
            xTempElement.Add(new NoahHitXElement("Resolution", (int)hitDataCurve.ReleaseResolution));
            xTempElement.Add(new NoahHitXElement("PreDelay", (int)hitDataCurve.ReleaseStartTime));

            return xNode;
        }

        /// <summary>
        /// Writes an input/output curve with at most 61 points. The per-point frequency is not
        /// written, matching the reader, which takes it from the curve.
        /// </summary>
        private static NoahHitXElement GenerateXml(InputOutputCurveData inputOutputCurveData, TestId testId)
        {
            if (inputOutputCurveData.Points == null)
            {
                return null;
            }

            var elementName = testId.ToElementName();
            if (string.IsNullOrEmpty(elementName))
            {
                return null;
            }

            var xNode = new NoahHitXElement(elementName);

            // Create the conditions element.
            xNode.Add(inputOutputCurveData.Conditions.ToXml(testId));

            // Write the points.
            for (var i = 0; i < inputOutputCurveData.Points.Length && i < 61; i += 1)
            {
                xNode.Add(inputOutputCurveData.Points[i].ToIoXml());
            }

            return xNode;
        }

        /// <summary>
        /// Unlike ToXml(ProbePoint), this layout has no Frequency element.
        /// </summary>
        private static NoahHitXElement ToIoXml(this ProbePoint probePoint)
        {
            var pointElement = new NoahHitXElement("Point");
            pointElement.Add(new NoahHitXElement("Input", probePoint.Input.ToFractionString(1)));
            pointElement.Add(new NoahHitXElement("Output", probePoint.Output.ToFractionString(1)));
            return pointElement;
        }

        /// <summary>
        /// Writes the noise curve with up to 169 points followed by the overall RMS value. Returns
        /// null when Points is null, so a curve that was read with RMS only is not written.
        /// </summary>
        private static NoahHitXElement GenerateXml(EquivInputNoiseCurveData eqInputNoiseCurveData, TestId testId)
        {
            if (eqInputNoiseCurveData.Points == null)
            {
                return null;
            }

            var elementName = testId.ToElementName();
            if (string.IsNullOrEmpty(elementName))
            {
                return null;
            }
            var xNode = new NoahHitXElement(elementName);

            // Create the conditions element.
            xNode.Add(eqInputNoiseCurveData.Conditions.ToXml(testId));

            // Write the points.
            for (var i = 0; i < eqInputNoiseCurveData.Points.Length && i < 169; i += 1)
            {
                xNode.Add(eqInputNoiseCurveData.Points[i].ToXml());
            }

            xNode.Add(new NoahHitXElement("EquivalentRootMeanSquare",
                                          eqInputNoiseCurveData.EquivNoise.ToFractionString(1)));

            return xNode;
        }

        /// <summary>
        /// Writes every harmonic distortion curve as one Point under a single element. Returns null
        /// when no curve has points.
        /// </summary>
        private static NoahHitXElement GenerateXml(IList<Common.Data.Hit.HarmonicDistortion.HarmonicDistortionCurveData> hitCurves, TestId testId)
        {
            if ((hitCurves == null) ||
                !hitCurves.Any(c => c?.Points != null))
            {
                return null;
            }

            var elementName = testId.ToElementName();
            if (string.IsNullOrEmpty(elementName))
            {
                return null;
            }

            var xNode = new NoahHitXElement(elementName);

            // Conditions are taken from the first curve and have Frequency and Level cleared,
            // because those differ for each measurement and are written per Point instead.
            var conditions = (HitDataConditions)hitCurves.First().Conditions.Clone();
            conditions.Frequency = null;
            conditions.Level = null;
            xNode.Add(conditions.ToXml(testId));

            foreach (var curve in hitCurves)
            {
                if (curve.Points != null)
                {
                    var child = new NoahHitXElement("Point");
                    xNode.Add(child);
                    child.Add(new NoahHitXElement("Frequency", curve.Frequency));
                    // Input falls back to 70.0 when the curve's conditions have no Level.
                    child.Add(new NoahHitXElement("Input", (curve.Conditions.Level ?? 70.0d).ToFractionString(1)));
                    // This step expects the points ordered as fundamental, 2nd harmonic and 3rd
                    // harmonic, matching what the reader produces. Harmonics without a point are
                    // not written.
                    child.Add(new NoahHitXElement("Fx1", curve.Points[0].Output.ToFractionString(1)));
                    if (curve.Points.Length > 1)
                    {
                        child.Add(new NoahHitXElement("Fx2", curve.Points[1].Output.ToFractionString(1)));
                    }

                    if (curve.Points.Length > 2)
                    {
                        child.Add(new NoahHitXElement("Fx3", curve.Points[2].Output.ToFractionString(1)));
                    }
                    // THD is written with two decimal places, while the levels use one.
                    child.Add(new NoahHitXElement("ThirdHD", curve.Thd.ToFractionString(2)));
                }
            }

            return xNode;
        }

        /// <summary>
        /// Writes the battery conditions block. Returns null when conditions or Level is missing,
        /// and GenerateXml then skips the battery curve. Unlike ToXml, SignalFrequency is written
        /// whenever it is set, whatever the signal type, and the battery fields use fallbacks
        /// instead of being omitted.
        /// </summary>
        public static NoahHitXElement ToXmlBatteryConditions(this HitDataConditions conditions, TestId testId)
        {
            if (conditions?.Level == null)
            {
                return null;
            }

            var xNode = new NoahHitXElement("BatteryConditions");

            xNode.Add(new NoahHitXElement("ManufacturerCode", SuiteProps.Configuration.NoahVendorId));
            xNode.Add(new NoahHitXElement("DevTypeCode", "1"));
            xNode.Add(new NoahHitXElement("SignalType", TypeConverter.ToXmlHit(conditions.SignalType)));
            xNode.Add(new NoahHitXElement("SignalOutput", TypeConverter.ToXml(conditions.OutputType)));
            xNode.Add(new NoahHitXElement("SignalLevel", conditions.Level.ToFractionString(1)));
            if (conditions.Frequency != null)
            {
                xNode.Add(new NoahHitXElement("SignalFrequency", conditions.Frequency.Value));
            }

            // BatteryType is always written as the Undefined text.
            xNode.Add(new NoahHitXElement("BatteryType", s_Undefined));
            xNode.Add(new NoahHitXElement("BatteryPillType", conditions.HearingAidInfo?.BatteryPill?.NoahName() ?? s_Undefined));
            // Missing voltage falls back to 1.3 and missing impedance to 6.0; both are scaled by
            // 1000 and written with three decimals.
            xNode.Add(new NoahHitXElement("BatteryVoltage", ((conditions.HearingAidInfo?.Voltage ?? 1.3) * 1000.0).ToFractionString(3)));
            xNode.Add(new NoahHitXElement("BatteryImpedance", ((conditions.HearingAidInfo?.BatteryPill?.Impedance() ?? 6.0) * 1000.0).ToFractionString(3)));

            xNode.Add(new NoahHitXElement("MeasurementIdentification", testId.ToMeasurementId()));

            return xNode;
        }

        /// <summary>
        /// Writes battery current points under battery-specific conditions, up to 169 points. A
        /// curve without a Level in its conditions produces no element.
        /// </summary>
        private static NoahHitXElement GenerateXml(BatteryCurrentCurveData batteryCurveData, TestId testId)
        {
            if (batteryCurveData.Points == null)
            {
                return null;
            }

            var elementName = testId.ToElementName();
            if (string.IsNullOrEmpty(elementName))
            {
                return null;
            }

            var conditions = batteryCurveData.Conditions.ToXmlBatteryConditions(testId);
            if (conditions == null)
            {
                return null;
            }

            var xNode = new NoahHitXElement(elementName);

            xNode.Add(conditions);

            // Write the points.
            for (var i = 0; i < batteryCurveData.Points.Length && i < 169; i += 1)
            {
                xNode.Add(batteryCurveData.Points[i].ToBatteryXml());
            }

            return xNode;
        }

        /// <summary>
        /// Reverses the reader's scaling: Output 1.25 is written as Current 125.00 with two
        /// decimals; Input is not written.
        /// </summary>
        private static NoahHitXElement ToBatteryXml(this ProbePoint point)
        {
            var pointElement = new NoahHitXElement("BatteryCurve");
            pointElement.Add(new NoahHitXElement("Frequency", point.Frequency));
            pointElement.Add(new NoahHitXElement("Current", (point.Output * 100.0).ToFractionString(2)));
            return pointElement;
        }
    }
}
