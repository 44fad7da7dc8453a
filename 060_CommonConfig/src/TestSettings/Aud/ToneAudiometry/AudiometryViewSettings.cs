/*
 * Holds the switches for what the tone audiometry chart draws: dual plot, unmasked points, 5 dB
 * levels, speech banana, phonemes, hearing-loss regions, common sounds and a transducer watermark.
 * Each setter passes the new value to SetProperty for storage and change notification. Two
 * read-only properties pass through the speech banana and hearing-loss region settings of the
 * AudSettings held in m_audSettings. This class never assigns that field itself.
 */
using Common.Config.Attributes;
using Common.SuiteTools;
using Common.Localization.Properties;
using Localization;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
	public class AudiometryViewSettings : Settings
	{
		/// <summary>
		/// Five switches start on. The unmasked points, common sounds and transducer watermark
		/// start off.
		/// </summary>
		private bool m_useDualPlot = true;
		private bool m_showUnmaskedPoints;
		private bool m_show5dBLevels = true;
		private bool m_showCommonSounds;
		private bool m_showSpeechBanana = true;
		private bool m_showSpeechPhonemes = true;
		private bool m_showHearingLossRegions = true;
		private bool m_showTransducerWatermark;

		/// <summary>
		/// This field is internal so other code in the assembly can attach the owning settings.
		/// While it is null, both pass-through properties return null.
		/// </summary>
		internal AudSettings m_audSettings;

		public AudiometryViewSettings()
		{
		}

		[Group(nameof(Resources.View_Group))]
		[Label(nameof(Resources.UseDualPlot_Desc))]
		public bool UseDualPlot
		{
			get { return m_useDualPlot; }
			set
			{
				// ReSharper disable once ExplicitCallerInfoArgument
				SetProperty(value, ref m_useDualPlot, nameof(UseDualPlot));
			}
		}

		[Group(nameof(Resources.View_Group))]
		[Label(nameof(Resources.ShowUnmaskedPoints_Desc))]
		public bool ShowUnmaskedPoints
		{
			get { return m_showUnmaskedPoints; }
			set
			{
				// ReSharper disable once ExplicitCallerInfoArgument
				SetProperty(value, ref m_showUnmaskedPoints, nameof(ShowUnmaskedPoints));
			}
		}

		[Group(nameof(Resources.View_Group))]
		[Label(nameof(Resources.Show5dBLevels_Desc))]
		public bool Show5dBLevels
		{
			get { return m_show5dBLevels; }
			set
			{
				// ReSharper disable once ExplicitCallerInfoArgument
				SetProperty(value, ref m_show5dBLevels, nameof(Show5dBLevels));
			}
		}

		[Group(nameof(Resources.View_Group))]
		[Label(nameof(Resources.ShowSpeechBanana_Desc))]
		public bool ShowSpeechBanana
		{
			get { return m_showSpeechBanana; }
			set
			{
				// ReSharper disable once ExplicitCallerInfoArgument
				SetProperty(value, ref m_showSpeechBanana, nameof(ShowSpeechBanana));
			}
		}

		[Group(nameof(Resources.View_Group))]
		[Label(nameof(Resources.ShowSpeechPhonemes_Desc))]
		public bool ShowSpeechPhonemes
		{
			get { return m_showSpeechPhonemes; }
			set
			{
				// ReSharper disable once ExplicitCallerInfoArgument
				SetProperty(value, ref m_showSpeechPhonemes, nameof(ShowSpeechPhonemes));
			}
		}

		[Group(nameof(Resources.View_Group))]
		[Label(nameof(Resources.ShowHearingLoss_Desc))]
		public bool ShowHearingLoss
		{
			// The backing field's name differs from the property's, so the notification name comes
			// from nameof(ShowHearingLoss) and not from the field.
			get { return m_showHearingLossRegions; }
			set
			{
				SetProperty(value, ref m_showHearingLossRegions, nameof(ShowHearingLoss));
			}
		}		

		[Group(nameof(Resources.View_Group))]
		[Label(nameof(Resources.ShowCommonSounds_Desc))]
		public bool ShowCommonSounds
		{
			get { return m_showCommonSounds; }
			set
			{
				// ReSharper disable once ExplicitCallerInfoArgument
				SetProperty(value, ref m_showCommonSounds, nameof(ShowCommonSounds));
			}
		}

		[Group(nameof(Resources.View_Group))]
		[Label(nameof(Resources.ShowTransducerWatermark_Desc))]
		public bool ShowTransducerWatermark
		{
			get { return m_showTransducerWatermark; }
			// No name is passed here, so SetProperty's caller-info parameter fills in this
			// property's name.
			set { SetProperty(value, ref m_showTransducerWatermark); }
		}

		/// <summary>
		/// JsonIgnore keeps these borrowed objects out of this class's JSON, so they are stored
		/// only with their owner.
		/// </summary>
		[JsonIgnore, DoNotShow]
		public SpeechBananaSettings SpeechBananaSettings
		{
			get { return m_audSettings?.SpeechBananaSettings; }
		}
		
		[JsonIgnore, DoNotShow]
		public HearingLossRegionSettings HearingLossRegionSettings
		{
			get { return m_audSettings?.HearingLossRegionSettings; }
		}
	}
}
