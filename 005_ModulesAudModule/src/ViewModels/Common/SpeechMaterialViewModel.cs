/*
 * Holds the state of a speech test: the selected speech material, its usable word lists, the
 * selected list, its words wrapped as WordViewModels, and the current word. Selecting a material
 * fills WordLists and picks the first list, which in turn picks its first word. SelectedWord and
 * SelectedWordViewModel keep each other in step. The last material name is stored in
 * SpeechMaterialSettings, and a change to that setting reselects the material. MoveToNextWord and
 * MoveToPrevWord step through the words and, when AutoAdvanceGroup is set, cross into the
 * neighbouring list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Playlists;
using Common.Playlists;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

// ReSharper disable once CheckNamespace
// ReSharper disable MemberCanBePrivate.Global

namespace Modules.AudModule.ViewModels.Common
{

    /// <summary>
    /// Wraps one IWord for display; IsPlayed is kept in m_scored.
    /// </summary>
    public class WordViewModel : PropertyChangeHelper
    {
        #region fields

        private bool m_scored;

        #endregion

        #region constructors

        public WordViewModel() { }

        public WordViewModel(IWord word)
        {
            Word = word;
        }

        #endregion

        #region public properties

        public IWord Word { get; set; }

        /// <summary>
        /// Null when no word is set.
        /// </summary>
        public string Text => Word?.Text;

	    public bool IsPlayed
        {
            get => m_scored;
	        set => SetProperty(value, ref m_scored);
        }

        #endregion
    }

    public class SpeechMaterialViewModel : PropertyChangeHelper
    {
        #region fields

        private readonly ISpeechMaterialManager m_speechMaterialManager;

        private IWordList m_selectedWordList;
        private IWord m_selectedWord;
        private IList<WordViewModel> m_wordViewModels;
        private WordViewModel m_selectedWordViewModel;

        /// <summary>
        /// Created in the constructor with this instance as its owner; it writes back into
        /// SelectedSpeechMaterial on OK.
        /// </summary>
        private readonly SpeechMaterialSelectorViewModel m_speechMaterialSelectorViewModel;

        private readonly IObservableCollection<IWordList> m_wordlists;

        private ISpeechMaterial m_selectedSpeechMaterial;
        private List<ISpeechMaterial> m_speechMaterials;

        private ISpeechMaterial m_quickSinMaterial;

        private readonly SpeechMaterialSettings m_speechMaterialSettings;

        private bool m_autoAdvanceGroup;

        #endregion

        #region constructors

        public SpeechMaterialViewModel(ISpeechMaterialManager speechMaterialManager, SpeechMaterialSettings speechMaterialSettings)
        {
            m_speechMaterialManager = speechMaterialManager;
            m_speechMaterialSelectorViewModel = new SpeechMaterialSelectorViewModel(this);
            // Must exist before SelectedSpeechMaterial is assigned below, because that setter
            // clears and refills it.
            m_wordlists = new ObservableCollection<IWordList>();
            m_speechMaterialSettings = speechMaterialSettings;
            // Restores the last material by name and falls back to the first material of any type,
            // or null if there are none. This runs before the settings handler is attached, so the
            // setter's own write of the name does not trigger a reselection.
            SelectedSpeechMaterial = speechMaterialManager.SpeechMaterials.FirstOrDefault(n => n.Name == m_speechMaterialSettings.LastSpeechMaterialName) ??
                speechMaterialManager.SpeechMaterials.FirstOrDefault();
            m_speechMaterialSettings.PropertyChanged += OnSpeechMaterialSettingsPropertyChanged;
            m_showSpeechMaterialSelectorCommand = new ManualCommand(ShowSpeechMaterialSelector);
        }

        #endregion

        #region public properties

        public ISpeechMaterialManager SpeechMaterialManager => m_speechMaterialManager;

		private void OnSpeechMaterialSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Reselects from the stored name. When that name resolves to the current material, the
            // setter's equality check ends the round trip.
            if (args.PropertyName == nameof(SpeechMaterialSettings.LastSpeechMaterialName))
            {
                SelectedSpeechMaterial = m_speechMaterialManager.SpeechMaterials.FirstOrDefault(n => n.Name == m_speechMaterialSettings.LastSpeechMaterialName) ??
                    m_speechMaterialManager.SpeechMaterials.FirstOrDefault();
            }
        }

        private void ShowSpeechMaterialSelector()
        {
            // The dialog is seeded with the current material so it opens on it.
            m_speechMaterialSelectorViewModel.SelectedSpeechMaterial = m_selectedSpeechMaterial;
            SuiteProps.Dialog.ShowDialog(m_speechMaterialSelectorViewModel);
        }

        /// <summary>
        /// Filled on first read with the SpeechRecognition materials only, then cached; later
        /// changes in the manager are not seen.
        /// </summary>
        public IEnumerable<ISpeechMaterial> SpeechMaterials => m_speechMaterials ?? (m_speechMaterials = m_speechMaterialManager.SpeechMaterials.Where(n => n.Type == SpeechMaterialType.SpeechRecognition).ToList());

        /// <summary>
        /// Cached only when a QuickSin material exists; a null result is not stored, so the search
        /// runs again on every read.
        /// </summary>
        public ISpeechMaterial QuickSinMaterial => m_quickSinMaterial ?? (m_quickSinMaterial = m_speechMaterialManager.SpeechMaterials.FirstOrDefault(n => n.Type == SpeechMaterialType.QuickSin));

		public IObservableCollection<IWordList> WordLists => m_wordlists;

	    public ISpeechMaterial SelectedSpeechMaterial
        {
	        get => m_selectedSpeechMaterial;
	        set
            {
                // Reference comparison; assigning the same material does nothing.
                if (value == m_selectedSpeechMaterial)
                    return;
                m_selectedSpeechMaterial = value;
                if (m_selectedSpeechMaterial != null)
                {
                    m_wordlists.Clear();
                    // Keeps only lists that have words and whose track is not the calibration
                    // track; at the next step, lists that are not WordList instances are skipped
                    // too.
                    foreach (var wordlist in m_selectedSpeechMaterial.WordLists.Where(n => n.Words.Count > 0 && n.TrackIndex != m_selectedSpeechMaterial.CalibrationFileIndex))
                    {
                        var speechMaterialWordlist = wordlist as WordList;
                        if (speechMaterialWordlist != null)
                            m_wordlists.Add(speechMaterialWordlist);
                    }

                    // Cascades through SelectedWordList to the list's first word.
                    SelectedWordList = m_wordlists.FirstOrDefault();
                    m_speechMaterialSettings.LastSpeechMaterialName = m_selectedSpeechMaterial.Name;
                }
                else
                {
                    // A null material empties WordLists but leaves the selected list and its words
                    // as they were.
                    m_wordlists.Clear();
                }
	            OnPropertyChanged();
            }
        }

        public IWordList SelectedWordList
        {
	        get => m_selectedWordList;
	        set
            {
                if (value == m_selectedWordList)
                    return;
                m_selectedWordList = value;
                // A fresh wrapper list is built for each selection, so IsPlayed flags start
                // cleared whenever the list changes; a null list sets WordViewModels to null.
                WordViewModels = m_selectedWordList?.Words.Select(w => new WordViewModel(w)).ToList();
                if (m_selectedWordList != null)
                    SelectedWord = m_selectedWordList.Words.FirstOrDefault();
	            OnPropertyChanged();
            }
        }

        public IList<WordViewModel> WordViewModels
        {
            get => m_wordViewModels;
	        set => SetProperty(value, ref m_wordViewModels);
        }

        public WordViewModel SelectedWordViewModel
        {
            get => m_selectedWordViewModel;
	        set
	        {
		        // SetProperty returns true only on a real change, which stops the mutual updates
		        // between this setter and SelectedWord after one pass.
		        if (SetProperty(value, ref m_selectedWordViewModel))
					SelectedWord = value?.Word;
	        }
        }

        public IWord SelectedWord
        {
	        get => m_selectedWord;
	        set
	        {
		        if (SetProperty(value, ref m_selectedWord))
					SelectedWordViewModel = WordViewModels?.FirstOrDefault(w => w.Word == m_selectedWord);
	        }
        }

        public bool AutoAdvanceGroup
        {
            get => m_autoAdvanceGroup;
	        set => SetProperty(value, ref m_autoAdvanceGroup);
        }

        /// <summary>
        /// Returns true only when the move stays inside the current list. In a three-word list at
        /// index 2 with AutoAdvanceGroup on, the next list is selected, its first word becomes
        /// current and the result is false. A current word missing from the list gives index -1, so
        /// the move goes to index 0.
        /// </summary>
        public bool MoveToNextWord()
        {
            if (m_selectedWordList == null)
                return false;

            int wordIdx = m_selectedWordList.Words.IndexOf(m_selectedWord);
            if (wordIdx < m_selectedWordList.Words.Count - 1)
            {
                SelectedWord = m_selectedWordList.Words[wordIdx + 1];
            }
            else if(m_autoAdvanceGroup)
            {
                wordIdx = m_wordlists.IndexOf(m_selectedWordList) + 1;
                if (wordIdx < m_wordlists.Count)
                {
                    SelectedWordList = m_wordlists[wordIdx];
                    return false;
                }
                return false;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// With AutoAdvanceGroup on, this returns true even at the first word of the first list,
        /// where nothing changes.
        /// </summary>
        public bool MoveToPrevWord()
        {
            if (m_selectedWordList == null)
                return false;

            var wordIdx = m_selectedWordList.Words.IndexOf(m_selectedWord);
            if (wordIdx > 0)
            {
                SelectedWord = m_selectedWordList.Words[wordIdx - 1];
            }
            else if (m_autoAdvanceGroup)
            {
                wordIdx = m_wordlists.IndexOf(m_selectedWordList) - 1;
                if (wordIdx >= 0)
                {
                    SelectedWordList = m_wordlists[wordIdx];
                    // Selecting the list first moves to its first word; this line then moves on to
                    // its last word.
                    SelectedWord = m_selectedWordList.Words.LastOrDefault();
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        #endregion

        #region ICommands

        public ManualCommand ShowSpeechMaterialSelectorCommand => m_showSpeechMaterialSelectorCommand;

        private readonly ManualCommand m_showSpeechMaterialSelectorCommand;

        #endregion

    }
}
