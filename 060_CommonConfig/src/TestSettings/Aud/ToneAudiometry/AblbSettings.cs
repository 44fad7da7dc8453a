/*
 * Holds one integer setting, the pulse period, which defaults to 1000 and is shown as a
 * technician-level slider; the setter goes through SetProperty.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Localization;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
	public class AblbSettings : Settings
	{
		private int m_pulsePeriod = 1000;

		[Group(nameof(Localization.Properties.Resources.Signal_Group))]
		[Label("Pulse Period")]
		[View(ViewType.Slider, 100, 4000, 50, false)]
		[AccessLevel(AccessLevel.Technician, false)]
		public int PulsePeriod
		{
			get { return m_pulsePeriod; }
			set { SetProperty(value, ref m_pulsePeriod); }
		}
	}
}
