/*
 * Holds the defaults of the Mha simulator: the playback output, the starting level, the simulation
 * mode and the default fitting rule. Each is shown with a group, label and view attribute. Output
 * validation matches HlsSettings, but here the stored default is AC1 rather than None.
 */
using System.Linq;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.Config.TestSettings.Simulators.Mha
{
	public class MhaSettings : Settings
	{
	    private OutputType m_outputType = OutputType.AC1;
		[Group("General_Group")]
		[View(ViewType.ListRadioButton)]
		[AvailableValuesResolver("Common.Config.TestSettings.Common.AvailableOutputsHelper", nameof(AvailableOutputsHelper.PlaybackOutputs), null)]
        [Label("Output_Desc")]
        public OutputType OutputType
        {
            get
            {
                // Falls back to the first PlaybackOutputs entry when the stored output is not
                // listed. For example, if AC1 is missing from the list, whatever comes first is
                // returned. The field keeps AC1, so it is reported again once that output is
                // available.
                return AvailableOutputsHelper.PlaybackOutputs.Any(o=>((OutputType)o) == m_outputType) ? m_outputType : (OutputType)AvailableOutputsHelper.PlaybackOutputs.FirstOrDefault();
            }
            set
            {
                SetProperty(value, ref m_outputType);
            }
        }

	    private int m_defaultLevel = 70;

        [Group("General_Group")]
        [View(ViewType.Slider, 0, 100, 5)]
        [Label("DefaultLevel_Desc")]
        public int DefaultLevel
        {
            get { return m_defaultLevel; }
            set { SetProperty(value, ref m_defaultLevel); }
        }

        private SimulationMode m_simulationMode = SimulationMode.Static;

		[Group("General_Group")]
        [View(ViewType.ListRadioButton)]
        [AvailableValues(SimulationMode.Speech, SimulationMode.ConstantLevel, SimulationMode.Static, SimulationMode.DynamicContinuous, SimulationMode.DynamicPeriodic)]
        [Label("SimulationMode")]
        public SimulationMode SimulationMode
        {
			get { return m_simulationMode; }
			set { SetProperty(value, ref m_simulationMode); }
		}

        /// <summary>
        /// None is the starting rule and is also one of the six values the attribute offers, so the
        /// user can return to no prescription.
        /// </summary>
        private FittingPrescriptionType m_defaultfittingPrescriptionType = FittingPrescriptionType.None;

        [Group("General_Group")]
        [View(ViewType.ListRadioButton)]
        [AvailableValues(FittingPrescriptionType.Cam2, FittingPrescriptionType.CamEq, FittingPrescriptionType.TwoCc, FittingPrescriptionType.TwoCcEq, FittingPrescriptionType.Noah3, FittingPrescriptionType.None)]
        [Label("DefaultFittingRule")]
        public FittingPrescriptionType DefaultfittingPrescriptionType
        {
            get { return m_defaultfittingPrescriptionType; }
            set { SetProperty(value, ref m_defaultfittingPrescriptionType); }
        }
    }
}
