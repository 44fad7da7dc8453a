/*
 * Two chart point types extend TonePoint. PhonemePoint adds a phoneme label. CommonSoundPoint adds
 * an icon name whose UIElement is looked up by IconFromNameConverter on first read and then
 * cached.
 */
using Common.Icons;
using Newtonsoft.Json;
using System.Windows;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
	public class PhonemePoint : TonePoint
	{
		private string m_phoneme;

		public PhonemePoint()
		{
		}

		public PhonemePoint(double frequency, double level, string phoneme = null)
			: base(frequency, level)
		{
			m_phoneme = phoneme;
		}

		public PhonemePoint(Point point, string phoneme = null)
			: base(point)
		{
			m_phoneme = phoneme;
		}

		[JsonProperty]
		public string Phoneme
		{
			get { return m_phoneme; }
			set
			{
				// ReSharper disable once ExplicitCallerInfoArgument
				SetProperty(value, ref m_phoneme, nameof(Phoneme));
			}
		}
	}

	public class CommonSoundPoint : TonePoint
	{
		private string m_iconName;
		private UIElement m_icon;

		public CommonSoundPoint()
		{
		}

		public CommonSoundPoint(double frequency, double level, string iconName = null)
			: base(frequency, level)
		{
			m_iconName = iconName;
		}

		[JsonProperty]
		public string IconName
		{
			get { return m_iconName; }
			set
			{
				// ReSharper disable once ExplicitCallerInfoArgument
				if (SetProperty(value, ref m_iconName, nameof(IconName)))
				{
					// Clearing the cache makes the next Icon read build the icon from the new
					// name. The notification tells bindings to re-read it.
					m_icon = null;
					OnPropertyChanged(nameof(Icon));
				}
			}
		}

		public UIElement Icon
		{
			// A null lookup result is not cached, so every read retries the lookup until it
			// returns an element.
			get { return m_icon ?? (m_icon = IconFromNameConverter.GetIcon(m_iconName)); }
		}
	}
}
