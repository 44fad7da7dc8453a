/*
 * Per-user settings with three options in View_Group: a default ear side limited to Left or Right,
 * and two on/off switches. Each field initializer gives the default, and every setter goes through
 * the inherited SetProperty.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings
{
	[UserSpecific]
	[SettingFlags(SettingFlags.Subject)]
	public class GeneralSettings : RootSettings
	{
		/// <summary>
		/// Defaults for a new instance: the Right ear, with both switches on.
		/// </summary>
		private bool m_switchDualGraphs = true;
		private Earside m_defaultEarside = Earside.Right;
		private bool m_helpTopmost = true;

		[Group("View_Group")]
		[AvailableValues(Earside.Left, Earside.Right)]
		[Label("DefaultEarside_Desc")]
		public Earside DefaultEarside
		{
			get => m_defaultEarside;
			set => SetProperty(value, ref m_defaultEarside);
		}

		[Group("View_Group")]
		[Label("SwitchDualGraphs_Desc")]
		public bool SwitchDualGraphs
		{
			get => m_switchDualGraphs;
			set => SetProperty(value, ref m_switchDualGraphs);
		}

		[Group("View_Group")]
		[Label("HelpTopmost_Desc")]
		public bool HelpTopmost
		{
			get => m_helpTopmost;
			set => SetProperty(value, ref m_helpTopmost);
		}
	}
}
