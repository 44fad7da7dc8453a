/*
 * Per-user settings for the HLS and MHA simulators, marked as module settings for ModuleId.HlsMha,
 * so RootSettings writes their module id to JSON. The nested settings objects are created on first
 * read, so their getters never return null, even after null is assigned. Those setters store the
 * value directly, while PreferredHardware goes through SetProperty.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Simulators.Hls;
using Common.Config.TestSettings.Simulators.Mha;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings.Simulators
{
	[UserSpecific]
	[SettingFlags(ModuleId.HlsMha, SettingFlags.Module)]
	public class SimSettings : RootSettings
	{
		private SpeechMaterialSettings m_speechMaterialSettings; // not shown in settings dialog
		private HlsSettings m_hlsSettings;
		private MhaSettings m_mhaSettings;
		/// <summary>
		/// A new instance prefers Aud hardware.
		/// </summary>
		private ModuleId m_preferredHardware = ModuleId.Aud;

		[DoNotShow]
		public SpeechMaterialSettings SpeechMaterialSettings
		{
			get => m_speechMaterialSettings ?? (m_speechMaterialSettings = new SpeechMaterialSettings());
			set => m_speechMaterialSettings = value;
		}

		/// <summary>The module whose hardware the simulators play on; the other one is tried next.</summary>
		[DoNotShow]
		public ModuleId PreferredHardware
		{
			get => m_preferredHardware;
			set => SetProperty(value, ref m_preferredHardware);
		}

		public HlsSettings HlsSettings
		{
			get => m_hlsSettings ?? (m_hlsSettings = new HlsSettings());
			set => m_hlsSettings = value;
		}

		public MhaSettings MhaSettings
		{
			get => m_mhaSettings ?? (m_mhaSettings = new MhaSettings());
			set => m_mhaSettings = value;
		}
	}
}
