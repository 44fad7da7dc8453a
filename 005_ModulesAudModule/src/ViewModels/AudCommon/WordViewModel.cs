/*
 * Wraps an IWord for list display, exposing its text (null without a word) and an IsPlayed flag
 * that raises change notification.
 */
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudModule.ViewModels.AudCommon
{
	public class WordViewModel : PropertyChangeHelper
	{
		private bool m_scored;

		public WordViewModel()
		{
		}

		public WordViewModel(IWord word)
		{
			Word = word;
		}

		public IWord Word { get; set; }

		public string Text => Word?.Text;

		public bool IsPlayed
		{
			get { return m_scored; }
			set { SetProperty(value, ref m_scored); }
		}
	}
}
