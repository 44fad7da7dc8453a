/*
 * Keeps a chain of selections for a speech test: a speech material, one of its word lists, then a
 * word and its matching WordViewModel. Choosing a material rebuilds WordLists and selects the
 * first list, which rebuilds WordViewModels and selects the first word. The material's name is
 * saved to the settings, and a change to that setting re-selects by name. MoveToNextWord and
 * MoveToPrevWord step through words and, with AutoAdvanceGroup, across lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Playlists;
using Common.Localization.Properties;
using Common.Playlists;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudBaseModule.ViewModels
{
	public class SpeechMaterialViewModel : PropertyChangeHelper
	{
		#region Private fields

		private readonly ISpeechMaterialManager m_speechMaterialManager;
		private ISpeechMaterial m_selectedSpeechMaterial;
		private IWordList m_selectedWordList;
		private IWord m_selectedWord;
		private IList<WordViewModel> m_wordViewModels;
		private WordViewModel m_selectedWordViewModel;
		private readonly SpeechMaterialSelectorViewModel m_speechMaterialSelectorViewModel;
		private readonly IObservableCollection<IWordList> m_wordlists;
		private List<ISpeechMaterial> m_speechMaterials;
		private ISpeechMaterial m_quickSinMaterial;
		private readonly SpeechMaterialSettings m_speechMaterialSettings;
		private static Version SUPPORTED_SCHEMA = new Version("3.3.0.0");

		/// <summary>
		/// If to continue automatically from the end of a wordlist to the next one's first word
		/// </summary>
		private bool m_autoAdvanceGroup;

		#endregion

		#region Constructor

		public SpeechMaterialViewModel(ISpeechMaterialManager speechMaterialManager, SpeechMaterialSettings speechMaterialSettings)
		{
			m_speechMaterialManager = speechMaterialManager;
			m_speechMaterialSelectorViewModel = new SpeechMaterialSelectorViewModel(this);
			m_wordlists = new ObservableCollection<IWordList>();
			m_speechMaterialSettings = speechMaterialSettings;

			// Falls back to the first material when the saved name matches none. m_wordlists is
			// created above because the setter clears and fills it, and the settings handler is
			// attached only afterwards, so the name written during this first selection does not
			// reach it.
			SelectedSpeechMaterial = speechMaterialManager.SpeechMaterials.FirstOrDefault(n => n.Name == m_speechMaterialSettings.LastSpeechMaterialName ) ?? speechMaterialManager.SpeechMaterials.FirstOrDefault();
			m_speechMaterialSettings.PropertyChanged += OnSpeechMaterialSettingsPropertyChanged;

			ShowSpeechMaterialSelectorCommand = new ManualCommand(ShowSpeechMaterialSelector);
		}

		#endregion

		#region Public methods

		public ISpeechMaterialManager SpeechMaterialManager => m_speechMaterialManager;

		private void OnSpeechMaterialSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(SpeechMaterialSettings.LastSpeechMaterialName))
				SelectedSpeechMaterial = m_speechMaterialManager.SpeechMaterials.FirstOrDefault(n => n.Name == m_speechMaterialSettings.LastSpeechMaterialName) ?? m_speechMaterialManager.SpeechMaterials.FirstOrDefault();
		}

		private void ShowSpeechMaterialSelector()
		{
			m_speechMaterialSelectorViewModel.SelectedSpeechMaterial = m_selectedSpeechMaterial;
			SuiteProps.Dialog.ShowDialog(m_speechMaterialSelectorViewModel);
		}

		/// <summary>
		/// Built once on first read and cached, holding only WordList-type materials;
		/// QuickSinMaterial is cached the same way but is queried again on each read while no
		/// QuickSIN material exists.
		/// </summary>
		public IEnumerable<ISpeechMaterial> SpeechMaterials => m_speechMaterials ?? ( m_speechMaterials = m_speechMaterialManager.SpeechMaterials.Where(n => n.Type == SpeechMaterialType.WordList ).ToList() );

		public ISpeechMaterial QuickSinMaterial => m_quickSinMaterial ?? (m_quickSinMaterial = m_speechMaterialManager.SpeechMaterials.FirstOrDefault(n => n.Type == SpeechMaterialType.QuickSIN));

		public IObservableCollection<IWordList> WordLists => m_wordlists;

		private void CheckSchema(ISpeechMaterial sm)
		{
			// A null material or empty schema passes; otherwise Version comparison decides, so
			// "3.4" throws (minor 4 above 3) while "3.3" passes because its unset build part ranks
			// below 0.
			if (!string.IsNullOrEmpty(sm?.Schema) && new Version(sm.Schema) > SUPPORTED_SCHEMA)
				throw new Exception(Resources.UpdateRequired);
		}

		public ISpeechMaterial SelectedSpeechMaterial
		{
			get
			{

				return m_selectedSpeechMaterial;
			}
			set
			{
				if (value == m_selectedSpeechMaterial)
					return;

				// The check runs before assignment, so a rejected material leaves the previous
				// selection and word lists untouched.
				CheckSchema(value);
				m_selectedSpeechMaterial = value;
				if (m_selectedSpeechMaterial != null)
				{
					m_wordlists.Clear();
					// Skips empty lists and the calibration track; lists that are not the concrete
					// WordList type are dropped by the cast below.
					foreach (var wordList in m_selectedSpeechMaterial.WordLists.Where(n => n.Words.Count > 0 && n.TrackIndex != m_selectedSpeechMaterial.CalibrationFileIndex))
					{
						var wl = wordList as WordList;
						if (wl != null)
							m_wordlists.Add(wl);
					}
					SelectedWordList = m_wordlists.FirstOrDefault();
					// If the settings raise PropertyChanged here and the name lookup returns this
					// same material, the equality check at the top of the setter ends the
					// re-entry.
					m_speechMaterialSettings.LastSpeechMaterialName = m_selectedSpeechMaterial.Name;
				}else
					m_wordlists.Clear();

				OnPropertyChanged(nameof(SelectedSpeechMaterial));
			}
		}

		public IWordList SelectedWordList
		{
			get { return m_selectedWordList; }
			set
			{
				if (value == m_selectedWordList)
					return;
				m_selectedWordList = value;
				// View models are rebuilt fresh, so earlier IsPlayed flags are lost; they are
				// built before SelectedWord is set so its lookup finds the matching one. A null
				// list clears WordViewModels and leaves SelectedWord as it was.
				WordViewModels = m_selectedWordList?.Words.Select(w => new WordViewModel(w)).ToList();
				if (m_selectedWordList != null)
					SelectedWord = m_selectedWordList.Words.FirstOrDefault();
				OnPropertyChanged(nameof(SelectedWordList));
			}
		}

		public IList<WordViewModel> WordViewModels
		{
			get { return m_wordViewModels; }
			set { SetProperty(value, ref m_wordViewModels); }
		}

		public WordViewModel SelectedWordViewModel
		{
			get { return m_selectedWordViewModel; }
			set
			{
				// SetProperty returns false for an unchanged value, which stops this setter and
				// SelectedWord from calling each other endlessly.
				if (SetProperty(value, ref m_selectedWordViewModel))
					SelectedWord = value?.Word;
			}
		}

		public IWord SelectedWord
		{
			get { return m_selectedWord; }
			set
			{
				if (!SetProperty(value, ref m_selectedWord))
					return;
				SelectedWordViewModel = WordViewModels?.FirstOrDefault(w => w.Word == m_selectedWord);
			}
		}

		/// <summary>
		/// If to continue automatically from the end of a wordlist to the next one's first word
		/// </summary>
		public bool AutoAdvanceGroup
		{
			get { return m_autoAdvanceGroup; }
			set { SetProperty(value, ref m_autoAdvanceGroup); }
		}

		/// <summary>
		/// Moves to the next word in the wordlist skipping the rest of the wordlist.
		/// If the selected word is the last and word auto-advance is true, moves to the first word in the next wordlist.
		/// </summary>
		/// <returns>If went to the last word and there is no next</returns>
		public bool MoveToNextWord()
		{
			if (m_selectedWordList == null)
				return false;

			// Moving within the list returns true; at the last word with auto-advance, switching
			// to the next list (which selects its first word) returns false and having no next
			// list returns true; without auto-advance it returns false. A word not found gives -1,
			// selecting the first word.
			var wordIndex = m_selectedWordList.Words.IndexOf(m_selectedWord);
			if (wordIndex < m_selectedWordList.Words.Count - 1)
				SelectedWord = m_selectedWordList.Words[wordIndex + 1];
			else if (m_autoAdvanceGroup)
			{
				var wordListIndex = m_wordlists.IndexOf(m_selectedWordList) + 1;
				if (wordListIndex < m_wordlists.Count)
				{
					SelectedWordList = m_wordlists[wordListIndex];
					return false;
				}
			}
			else
				return false;
			return true;
		}

		/// <summary>
		/// Moves to the prev word in the wordlist skipping the rest of the wordlist.
		/// If the selected word is the first and word auto-advance is true, moves to the last word in the prev wordlist.
		/// </summary>
		/// <returns>If went to the first word and there is no prev</returns>
		public bool MoveToPrevWord()
		{
			if (m_selectedWordList == null)
				return false;

			// Moving back, or being at the first word with auto-advance, returns true even when no
			// previous list exists; the list switch first selects that list's first word, then the
			// next line moves to its last.
			var wordIndex = m_selectedWordList.Words.IndexOf(m_selectedWord);
			if (wordIndex > 0)
				SelectedWord = m_selectedWordList.Words[wordIndex - 1];
			else if (m_autoAdvanceGroup)
			{
				var wordListIndex = m_wordlists.IndexOf(m_selectedWordList) - 1;
				if (wordListIndex >= 0)
				{
					SelectedWordList = m_wordlists[wordListIndex];
					SelectedWord = m_selectedWordList.Words.LastOrDefault();
				}
			}
			else
				return false;
			return true;
		}

		#endregion

		public ManualCommand ShowSpeechMaterialSelectorCommand { get; }
	}
}
