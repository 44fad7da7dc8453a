/*
 * Backs an editor for one word-recognition curve. It creates one point editor for each level on a
 * fixed grid, all bound to the same curve data. It also exposes the curve's description and the
 * flags the view needs. The description is copied once, when the editor is built.
 */
using Common.Data.Aud.Speech;
using Common.Localization.Properties;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Speech;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudModule.ViewModels.WordRecognition
{
    public class WordRecognitionCurveDataEditorViewModel : PropertyChangeHelper
    {
        #region Constructors

        public WordRecognitionCurveDataEditorViewModel(
            WordRecognitionCurveViewModel wordRecognitionCurveViewModel)
        {
            m_wordRecognitionCurveViewModel = wordRecognitionCurveViewModel;

            // The level grid runs from 0 to 120 in steps of 5, inclusive at both ends, giving 25
            // point editors: 0, 5, …, 120.
            for (var iLevel = 0; iLevel <= 120; iLevel += 5)
            {
                m_points.Add(new WordRecognitionDataPointEditorViewModel(iLevel, m_wordRecognitionCurveViewModel.WordRecognitionCurveData));
            }

            // The description is read from the curve view model only here, and this class does not
            // refresh it later.
            UpdateDescription();
        }

        #endregion

        #region Private Methods

        private void UpdateDescription()
        {
            Description = m_wordRecognitionCurveViewModel.Description;
        }

        #endregion

        #region Properties

        private readonly WordRecognitionCurveViewModel m_wordRecognitionCurveViewModel;

        private readonly IObservableCollection<WordRecognitionDataPointEditorViewModel> m_points =
            new ObservableCollection<WordRecognitionDataPointEditorViewModel>();
        public IObservableCollection<WordRecognitionDataPointEditorViewModel> Points => m_points;

        public SpeechCurveData WordRecognitionCurveData => m_wordRecognitionCurveViewModel.WordRecognitionCurveData;

        /// <summary>
        /// True when there is no curve data. Otherwise the result depends on IsLikeThreshold for
        /// the curve's threshold type.
        /// </summary>
        public bool IsScoreSupported => WordRecognitionCurveData?.ThresholdType.IsLikeThreshold() ?? true;

        private string m_description;
        public string Description
        {
            get => m_description;
            set => SetProperty(value, ref m_description);
        }

        /// <summary>
        /// Unlike IsScoreSupported this has no null check, so reading it needs curve data to be
        /// present.
        /// </summary>
        public bool IsLevelBinaural => WordRecognitionCurveData.IsBinaural;

        #endregion
    }
}
