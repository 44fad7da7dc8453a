/*
 * Holds the defaults of the Hls simulator: the playback output, the starting level and the
 * simulation mode. Each is editable through a control described by its attributes.
 */
using System.Linq;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;

namespace Common.Config.TestSettings.Simulators.Hls
{    
	public class HlsSettings : Settings
	{
		private OutputType m_outputType = OutputType.None;
		[Group("General_Group")]
		[View(ViewType.ListRadioButton)]
        [AvailableValuesResolver("Common.Config.TestSettings.Common.AvailableOutputsHelper", nameof(AvailableOutputsHelper.PlaybackOutputs), null)]
		[Label("Output_Desc")]
		public OutputType OutputType
		{
			// The stored output is returned only if it is still in
			// AvailableOutputsHelper.PlaybackOutputs; otherwise the first playback output is
			// reported. For example, the default None yields the first entry unless None itself is
			// listed. The field is not rewritten, so a stored choice comes back if it becomes
			// available again.
			get { return AvailableOutputsHelper.PlaybackOutputs.Any(o => ((OutputType)o) == m_outputType) ? m_outputType : (OutputType)AvailableOutputsHelper.PlaybackOutputs.FirstOrDefault(); }
			set { SetProperty(value, ref m_outputType); }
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

        /// <summary>
        /// The mode used if not overridden by the test/protocol
        /// </summary>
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
	}
}
