/*
 * Module settings for ModuleId.Vo: two device settings, drum-beat settings, a list of licensed
 * devices, and developer-level capture and quality options. Every setter goes through the
 * inherited SetProperty. Each getter of a reference type creates a default object or an empty list
 * on first read, so callers never get null from it. Unlike the other settings classes here, this
 * class has no UserSpecific attribute.
 */
using System.Collections.Generic;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings.Vo
{
	[SettingFlags(ModuleId.Vo, SettingFlags.Module)]
	public class VoSettings : RootSettings
	{
		/// <summary>
		/// The defaults are a JPEG quality of 92 and a video quality of -1. -1 is also the first
		/// value listed in VideoQuality's AvailableValues.
		/// </summary>
		private int m_jpegQuality = 92;
		private int m_videoQuality = -1;
		private bool m_showVideoCapture;

		private VoDeviceSetting m_mainSetting;
		private VoDeviceSetting m_secondarySetting;
		private DrumBeatSettings m_drumBeatSettings;
		private List<string> m_licensedDevices;

		/// <summary>
		/// Main and secondary use the same type but are separate instances, each created on first
		/// read.
		/// </summary>
		public VoDeviceSetting MainSetting
		{
			get => m_mainSetting ?? (m_mainSetting = new VoDeviceSetting());
			set => SetProperty(value, ref m_mainSetting);
		}

		public VoDeviceSetting SecondarySetting
		{
			get => m_secondarySetting ?? (m_secondarySetting = new VoDeviceSetting());
			set => SetProperty(value, ref m_secondarySetting);
		}

		[DoNotShow]
		public DrumBeatSettings DrumBeatSettings
		{
			get => m_drumBeatSettings ?? (m_drumBeatSettings = new DrumBeatSettings());
			set => SetProperty(value, ref m_drumBeatSettings);
		}

		/// <summary>
		/// Names or id parts of the cameras this installation is licensed for; none by default.
		/// </summary>
		[DoNotShow]
		public List<string> LicensedDevices
		{
			get => m_licensedDevices ?? (m_licensedDevices = new List<string>());
			set => SetProperty(value, ref m_licensedDevices);
		}

		/// <summary>
		/// ShowVideoCapture, JpeqQuality and VideoQuality all carry AccessLevel.Developer.
		/// ShowVideoCapture starts as false.
		/// </summary>
		[AccessLevel(AccessLevel.Developer, false)]
		[Label("ShowVideoCapture_Desc")]
		public bool ShowVideoCapture
		{
			get => m_showVideoCapture;
			set => SetProperty(value, ref m_showVideoCapture);
		}
		
		[AccessLevel(AccessLevel.Developer, false)]
		[AvailableValues(50, 100, 1)]
		public int JpeqQuality
		{
			get => m_jpegQuality;
			set => SetProperty(value, ref m_jpegQuality);
		}
		
		[AccessLevel(AccessLevel.Developer, false)]
		[AvailableValues(-1, 0, 1, 2, 3, 75, 80, 85, 90)]
		[View(ViewType.ComboBox)] // needed to force individual GetText
		public int VideoQuality
		{
			get => m_videoQuality;
			set => SetProperty(value, ref m_videoQuality);
		}
	}
}
