/*
 * Presents one word of a QuickSin sentence and keeps its IsScored flag in step with the sentence
 * data's score for the word's Index. The flag is read from GetScore at construction or when
 * SentenceData is replaced, and refreshed whenever the current sentence data raises
 * PropertyChanged for ScoreMask.
 */
using Common.Data.Aud.QuickSin;
using Seldavex.MvvmTools.Helpers.Implementations;

using System.ComponentModel;

namespace Modules.AudModule.ViewModels.QuickSin
{
    public class QuickSinWordViewModel : PropertyChangeHelper
    {
        private bool m_isScored;
        private QuickSinSentenceData m_sentenceData;

        public QuickSinWordViewModel(string text, int index, bool isScoreable, QuickSinSentenceData sentenceData)
        {
            m_sentenceData = sentenceData;

            Text = text;
            Index = index;
            IsScoreable = isScoreable;

            var notifier = m_sentenceData as INotifyPropertyChanged;
            if (notifier != null) notifier.PropertyChanged += OnSentenceDataPropertyChanged;
            // Without sentence data the word reads as not scored.
            IsScored = m_sentenceData != null && m_sentenceData.GetScore(Index);
        }

        public string Text { get; set; }

        public int Index { get; set; }

        public bool IsScoreable { get; set; }

        public virtual bool IsScored
        {
            get { return m_isScored; }
            set { SetProperty(value, ref m_isScored, "IsScored"); }
        }

        public QuickSinSentenceData SentenceData
        {
            get { return m_sentenceData; }
            set
            {
                // Captured before SetProperty overwrites the field, so the handler can still be
                // detached from the previous data afterwards.
                var oldNotifier = m_sentenceData as INotifyPropertyChanged;
                if (SetProperty(value, ref m_sentenceData, "SentenceData"))
                {
                    // Moving the handler keeps the word listening only to its current sentence
                    // data, so a replaced object no longer changes IsScored.
                    if (oldNotifier != null) oldNotifier.PropertyChanged -= OnSentenceDataPropertyChanged;
                    var newNotifier = m_sentenceData as INotifyPropertyChanged;
                    if (newNotifier != null) newNotifier.PropertyChanged += OnSentenceDataPropertyChanged;
                    IsScored = m_sentenceData != null && m_sentenceData.GetScore(Index);
                }
            }
        }

        private void OnSentenceDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Other property changes are ignored.
            if (args.PropertyName == "ScoreMask")
            {
                IsScored = m_sentenceData.GetScore(Index);
            }
        }
    }
}
