/*
 * Reports required test frequencies that a curve skipped. MissingRequiredFrequencies picks the
 * required list for each curve by transducer type. It can pad the curve's tested frequencies with
 * int.MinValue and int.MaxValue so that frequencies outside the tested range also count. Both
 * lists then go to the static FindOutOfComplianceValues, which InteroctaveCompliance also uses.
 * CheckObs sets checkLimits and the reference curve that decide the padding, and each infraction
 * goes on the shared ComplianceEvent, which is sent and then replaced.
 */
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cores.Compliance.Aud
{
    internal class MissingValueCompliance : BaseAudValidationClass
    {
        #region Fields

        /// <summary>
        /// Set by CheckObs when it saw a curve whose ear or transducer differs from the stored one;
        /// it then allows padding even for a single-curve data set.
        /// </summary>
        private bool checkLimits;

        /// <summary>
        /// Reference curve whose ear and transducer decide whether a curve gets padded; CheckObs
        /// replaces it when a different combination arrives.
        /// </summary>
        private CurveDetails m_obsDetails;

        #endregion Fields

        #region Constructors

        public MissingValueCompliance(CurveDetails audObsDetails)
        {
            m_obsDetails = audObsDetails;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Calculates the list of frequencies missing in the compliance test. 
        /// </summary>
        /// <param name="testedFrequencies"> List of tested frequencies </param>
        /// <param name="requiredFrequencies"> List of required frequencies </param>
        /// <returns> List of frequencies missing in the compliance test. (True if the missing frequency is a ceiling/floor limit). </returns>
        internal static List<(int, bool)> FindOutOfComplianceValues(List<int> testedFrequencies, List<int> requiredFrequencies)
        {
            // Both lists are sorted in place, so the caller's lists end up reordered.
            testedFrequencies.Sort();
            requiredFrequencies.Sort();

            var missedFrequencies = new List<(int, bool)>();

            foreach (var reqFreq in requiredFrequencies)
            {
                // With fewer than two tested values there is no pair to test and nothing is
                // reported.
                for (int i = 0; i < testedFrequencies.Count - 1; i++)
                {
                    // Comparisons are strict, so a required frequency that was tested, or that
                    // lies outside the tested range, matches no pair. Example: tested [MinValue,
                    // 250, 500, 1000, MaxValue] and required [125, 750, 8000] give (125, true),
                    // (750, false), (8000, true).
                    if (testedFrequencies[i] < reqFreq && testedFrequencies[i + 1] > reqFreq)
                    {
                        //if the missing frequency is a ceiling/floor limit.
                        var isLimit = testedFrequencies[i] == int.MinValue || testedFrequencies[i + 1] == int.MaxValue;

                        missedFrequencies.Add(new() { Item1 = reqFreq, Item2 = isLimit });
                        // Stopping at the first bracketing pair reports each required entry at
                        // most once, though duplicate required entries are each reported.
                        break;
                    }
                }
            }

            return missedFrequencies;
        }

        internal void CheckObs(CurveDetails audObsDetails)
        {
            // A curve with the same transducer type and ear as the stored one (null-propagated, so
            // two nulls also match) keeps the reference and turns limit checks off.
            if (audObsDetails?.TransducerData?.Type == m_obsDetails?.TransducerData?.Type && audObsDetails?.Earside == m_obsDetails?.Earside)
                checkLimits = false;
            else
            {
                m_obsDetails = audObsDetails;
                checkLimits = true;
            }
        }

        /// <summary>
        /// For a data set, we find the tested frequencies of each curve and report the required ones that are missing.
        /// ISO 8253-1, A.3.7 Ensure that required frequencies have been tested and, where necessary, interpolate
        /// </summary>
        /// <param name="toneDataSet"></param>
        /// <returns></returns>
        internal bool MissingRequiredFrequencies(AudiometryDataSet toneDataSet)
        {
            ComplianceEvent.Info = MethodBase.GetCurrentMethod().Name;
            ComplianceEvent.Category = Cores.Compliance.ComplianceEvent.Categories.RequiredFrequencies;
            if (!Validate(toneDataSet))
            {
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                ComplianceEvent = new AudComplianceEvent();

                return false;
            }

            foreach (var curveData in toneDataSet)
            {
                List<int> requiredFrequencies = new();
                // Any other transducer type leaves the list empty, so that curve produces no
                // infractions.
                switch (curveData.TransducerData.Type)
                {
                    case Common.Interfaces.Enums.TransducerType.AC:
                        requiredFrequencies = AudComplianceProcessing.ComplianceSettings.RequiredFrequenciesAC.OrderBy(x => x).ToList();
                        break;

                    case Common.Interfaces.Enums.TransducerType.Bone:
                        requiredFrequencies = AudComplianceProcessing.ComplianceSettings.RequiredFrequenciesBC.OrderBy(x => x).ToList();
                        break;

                    case Common.Interfaces.Enums.TransducerType.FF:
                        requiredFrequencies = AudComplianceProcessing.ComplianceSettings.RequiredFrequenciesFF.OrderBy(x => x).ToList();
                        break;
                }

                var testedFrequecies = curveData.Collection.Select(f => f.Frequency).ToList();
                var testCurveFreql = testedFrequecies.ToList();
                bool notEqualEarsOridentifiedEar = curveData.Earside != m_obsDetails.Earside || (curveData?.TransducerData.Type != m_obsDetails.TransducerData?.Type);
                // This reduces to: the curve differs from the reference in ear or transducer, and
                // either checkLimits is set or the data set holds more than one curve; a curve
                // matching the reference is never padded, so only gaps inside its tested range
                // count.
                if ((checkLimits && notEqualEarsOridentifiedEar) || (!checkLimits && toneDataSet.Count > 1 && notEqualEarsOridentifiedEar))
                {
                    // Sentinels go only into the copy; with them, a required frequency below the
                    // lowest or above the highest tested tone is reported too.
                    testCurveFreql.Add(int.MinValue);
                    testCurveFreql.Add(int.MaxValue);
                }

                // The limit flag in Item2 is not used, so edge and inner gaps are reported alike.
                foreach (var missedFrequency in FindOutOfComplianceValues(testCurveFreql, requiredFrequencies))
                {
                    // The int frequency is formatted with "F2", so 1500 becomes "1500.00", using
                    // the current culture's decimal separator.
                    ComplianceEvent.Infractions.Add(new Infraction()
                    {
                        Label = "3 " + ComplianceResources.Compliance_RequiredFrequencies_Label,
                        Value = string.Format(ComplianceResources.Compliance_RequiredFrequencies_Details, curveData.Earside, curveData.TransducerData.Type, missedFrequency.Item1.ToString("F2"))
                    });
                }
            }

            AudComplianceControl.Current?.SendEvent(ComplianceEvent);
            // Infractions are read before the event is replaced, since the new event starts with
            // none.
            bool hasInfractions = ComplianceEvent.Infractions.Any();
            ComplianceEvent = new AudComplianceEvent();

            return hasInfractions;
        }

        #endregion Methods
    }
}
