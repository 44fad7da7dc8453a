namespace Common.Fitting
{
    using System.Collections.Generic;
    using System.Linq;
    using Common.Config.TestSettings.Common;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Targets;
    using DSL;

    /// <summary>
    /// The wrapper's calls into the DSL engine: the instances it creates, the assessment and hearing
    /// aid it hands over, and the targets, transforms and SPL thresholds it reads back.
    /// </summary>
    public unsafe partial class DslWrapper
    {
        private DSLmio* CreateDSLMioIntance(ClientType clientType)
        {
            return CreateDSLmioIntance(GetDSLClientType(clientType));
        }

        /// <summary>
        /// Hands the client's age, thresholds and measured RECD and REUG to the engine when they
        /// changed since the last request or the instance is new, and reads back the AC and UCL
        /// thresholds in SPL.
        /// </summary>
        private void UpdateAssessment()
        {
            if ((m_dslmio != null && !m_settingsChanged) || !EnsureDSLMioIntance())
            {
                return;
            }

            SetAge(m_settings.FittingClientSettings.FittingAge.ToMonths());
            Transducer_Type transducer = GetDSLTransducerType(m_settings.FittingOutputSettings.FittingTransducer);
            SetThreshold(Threshold_Type.AC, transducer, m_acPoints);
            SetThreshold(Threshold_Type.BC, transducer, m_bcPoints);
            SetThreshold(Threshold_Type.UCL, transducer, m_uclPoints);
            DataContainer recd = ToContainer(m_recdPoints);
            DSLmio_set_transform(m_dslmio, GetDSLRecdType(m_settings.FittingOutputSettings.RecdType), &recd);
            DataContainer reug = ToContainer(m_reugPoints);
            DSLmio_set_transform(m_dslmio, Acoustic_Transform_Procedures.Manual_REUG, &reug);

            m_acPointsInSPL = ReportThresholdInSPL(Threshold_Type.AC);
            m_uclPointsInSPL = ReportThresholdInSPL(Threshold_Type.UCL);
            m_settingsChanged = false;
        }

        private void SetThreshold(Threshold_Type type, Transducer_Type transducer, IList<GainPoint> points)
        {
            DataContainer curve = ToContainer(points);
            curve.Unit = ConvertDataUnitsToDSLUnits(AudioMode.HL);
            DSLmio_set_threshold(m_dslmio, type, transducer, &curve);
        }

        private IList<GainPoint> ReportThresholdInSPL(Threshold_Type type)
        {
            DataContainer curve;
            return DSLmio_report_threshold(m_dslmio, type, ConvertDataUnitsToDSLUnits(AudioMode.SPL), &curve) ? ToPoints(&curve) : null;
        }

        /// <summary>
        /// Hands the ear's hearing aid to the engine and reads the target for the curve's
        /// verification format and signal at the input level; null when the engine reports none.
        /// </summary>
        private IList<FittingPoint> ReportDSLmioTarget(Earside earside, FittingCurveType testType, double inputLevel)
        {
            if (!EnsureDSLMioIntance())
            {
                return null;
            }

            HearingAidSettings hearingAid = m_settings.GetHearingAidSettings(earside);
            DSLmio_set_hearing_aid(m_dslmio, GetDSLHearingAidStyle(hearingAid.HearingAidType, hearingAid.FittingDepth),
                GetDSLVentSize(hearingAid.VentSize), GetDSLCircuitType(hearingAid.CircuitType),
                GetDSLHearingAidNumber(hearingAid.IsBinaural), GetDSLEnvironmentType(m_settings.FittingDslSettings.EnvironmentType));

            DataContainer target;
            if (!DSLmio_report_target(m_dslmio, GetDSLVerificationFormat(testType),
                    GetVerificationSignal(testType, m_settings.FittingDslSettings.VerificationSignal), inputLevel, &target))
            {
                return null;
            }

            return ToPoints(&target).Select(p => (FittingPoint)p).ToList();
        }

        /// <summary>
        /// A null instance asks the engine for an adult's transform.
        /// </summary>
        private IList<GainPoint> ReportPredictedTransforms(Acoustic_Transform_Type type, Acoustic_Transform_Procedures procedure, DSLmio* dslmio)
        {
            DataContainer transform;
            return DSLmio_report_transform(dslmio, type, procedure, &transform) ? ToPoints(&transform) : null;
        }

        /// <summary>
        /// As GetPredictedRECDValues, for the REUG: adults get the engine's adult prediction, other
        /// client types a temporary instance of their own type, destroyed before returning.
        /// </summary>
        public IList<GainPoint> GetPredictedREUGValues(ClientType clientType)
        {
            DSLmio* dslmio = clientType != ClientType.Adult ? CreateDSLMioIntance(clientType) : null;
            IList<GainPoint> retValue = ReportPredictedTransforms(Acoustic_Transform_Type.Predicted_Transform, Acoustic_Transform_Procedures.Manual_REUG, dslmio);
            DestroyDSLMioIntance(dslmio);
            return retValue;
        }

        /// <summary>
        /// A null list gives an empty curve; points beyond the container's size are dropped.
        /// </summary>
        private static DataContainer ToContainer(IList<GainPoint> points)
        {
            var curve = new DataContainer();
            foreach (GainPoint point in points?.Take(DataContainer.MaxPoints) ?? Enumerable.Empty<GainPoint>())
            {
                curve.Frequencies[curve.Count] = point.Frequency;
                curve.Values[curve.Count++] = point.Gain;
            }

            return curve;
        }

        private static IList<GainPoint> ToPoints(DataContainer* curve)
        {
            var points = new List<GainPoint>(curve->Count);
            for (int i = 0; i < curve->Count; i++)
            {
                points.Add(new GainPoint(curve->Frequencies[i], curve->Values[i]));
            }

            return points;
        }
    }
}
