/*
 * Flags required inter-octave frequencies that fall between two tested tones whose levels differ
 * too much. For each curve, the enabled inter-octave frequencies are checked against the curve's
 * tested frequencies with MissingValueCompliance.FindOutOfComplianceValues. The nearest tested
 * points on either side of each gap are then compared. Each offending (frequency, ear, transducer)
 * triple becomes one infraction on the shared ComplianceEvent, which is sent and then replaced by
 * a fresh event.
 */
using Common.Data.Aud.Audiometry;
using Common.Data.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cores.Compliance.Aud
{
    internal class InteroctaveCompliance : BaseAudValidationClass
    {
        internal bool MissedInteroctaveChecks(AudiometryDataSet toneDataSet)
        {
            ComplianceEvent.Info = MethodBase.GetCurrentMethod().Name;
            ComplianceEvent.Category = Cores.Compliance.ComplianceEvent.Categories.RequiredInterOctaveFrequencies;

            // When validation fails the event is still sent, then reset so the next check starts
            // empty, and false is returned.
            if (!Validate(toneDataSet))
            {
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                ComplianceEvent = new AudComplianceEvent();

                return false;
            }
            //List of (missing frequency, ear, transducer) entries on which the rule was violated.
            List<(int, Earside, TransducerType)> missingFrequenciesWithMissingData = new List<(int, Earside, TransducerType)>();

            foreach (var curveData in toneDataSet)
            {
                var pointsOnCurve = curveData.Collection.Select(f => (f.Frequency, f.Level, curveData.Earside,curveData.TransducerData.Type));

                // Only keys whose flag is true are required, so switching a frequency off in
                // RequireInterOctaveLevels removes it from the check.
                var requiredFrequencies = AudComplianceProcessing.ComplianceSettings.RequireInterOctaveLevels
                    .Where(kvp => kvp.Value)
                    .Select(kvp => kvp.Key)
                    .ToList();

                // No sentinels are added here, so a required frequency is returned only when it
                // lies strictly between two tested ones; frequencies already tested, or lying
                // outside the tested range, are ignored.
                List<(int, bool)> missedFrequencies = MissingValueCompliance.FindOutOfComplianceValues(pointsOnCurve.Select(f => f.Frequency).ToList(), requiredFrequencies);

                foreach (var missedFrequency in missedFrequencies)
                {
                    //looking for lower and higher frequencies.
                    var lowerFrequency = pointsOnCurve
                        .Where(v => v.Frequency <= missedFrequency.Item1)
                        .OrderByDescending(v => v)
                        .FirstOrDefault();

                    var higherFrequency = pointsOnCurve
                        .Where(v => v.Frequency >= missedFrequency.Item1)
                        .OrderBy(v => v)
                        .FirstOrDefault();

                    var neighboringPoints = new List<(int, double, Earside, TransducerType)>();

                    // A FirstOrDefault miss yields a default tuple whose Type is 0, which this
                    // test skips.
                    if(lowerFrequency.Type != 0)
                    {
                        neighboringPoints.Add(lowerFrequency);
                    }
                    if(higherFrequency.Type != 0)
                    {
                        neighboringPoints.Add(higherFrequency);
                    }

                    //checking the intensities.
                    if (neighboringPoints.Count == 2 && Math.Abs(neighboringPoints[0].Item2 - neighboringPoints[1].Item2) >= AudComplianceProcessing.ComplianceSettings.IORMaxAllowedIntensity &&
                        !missingFrequenciesWithMissingData.Contains((missedFrequency.Item1, neighboringPoints[0].Item3, neighboringPoints[0].Item4)))//assuming equal ears.
                        missingFrequenciesWithMissingData.Add((missedFrequency.Item1, neighboringPoints[0].Item3, neighboringPoints[0].Item4));
                }
            }

            foreach (var missedFrequencyPoint in missingFrequenciesWithMissingData)
            {
                // Format arguments go in as frequency, ear, transducer, in that order.
                ComplianceEvent.Infractions.Add(new Infraction()
                {
                    Label = "4 " + ComplianceResources.Compliance_RequiredFrequencies_Label,
                    Value = string.Format(ComplianceResources.Compliance_RequiredFrequencies_Details, missedFrequencyPoint.Item1, missedFrequencyPoint.Item2, missedFrequencyPoint.Item3)
                });
            }

            AudComplianceControl.Current?.SendEvent(ComplianceEvent);
            ComplianceEvent = new AudComplianceEvent();

            // The result comes from the local list, so resetting the event above does not affect
            // it.
            return missingFrequenciesWithMissingData.Any();
        }

        public class PointDescription
        {
            public Earside Earside { get; set; }

            public Earside Masking { get; set; }

            public List<AudiometryDataPoint> Points { get; set; }

            public TransducerType Transducer { get; set; }
        }
    }
}
