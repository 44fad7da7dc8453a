/*
 * Wraps one speech data point for binding. It passes on the point's level and masking changes as
 * its own notifications and keeps cached total, correct and score counts. The constructor
 * subscribes to the point's property and collection events, then fills the counts once. Later
 * changes to the word collection, fixed score or fixed word count recompute them. A null point is
 * allowed: the pass-through properties return defaults and the counts stay zero.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Common.Data.Aud.Speech;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudBaseModule.ViewModels
{
    class SpeechPointViewModel : PropertyChangeHelper
    {
        public SpeechPointViewModel(SpeechDataPoint dataPoint)
        {
            m_dataPoint = dataPoint;

            if (m_dataPoint != null)
            {
                m_dataPoint.PropertyChanged += OnDataPointOnPropertyChanged;
                m_dataPoint.CollectionChanged += OnDataPointOnCollectionChanged;
            }

            // Runs once here so the counts are filled before any event fires. With a null point it
            // returns at once, leaving every count at 0.
            UpdateScoreAndTotal();

            DeleteWordCommand = new GenericCommand<SpeechWord>(w => DeleteWord(w));
        }

        private void OnDataPointOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            UpdateScoreAndTotal();
        }

        private void OnDataPointOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(SpeechDataPoint.Level):
                    OnPropertyChanged(nameof(Level));
                    break;

                case nameof(SpeechDataPoint.MaskingLevel):
                    OnPropertyChanged(nameof(MaskingLevel));
                    break;

                case nameof(SpeechDataPoint.IsMasked):
                    OnPropertyChanged(nameof(IsMasked));
                    break;

                // A fixed score or word count can change the results without any collection
                // change, so either one triggers the same recount.
                case nameof(SpeechDataPoint.FixedScore):
                case nameof(SpeechDataPoint.FixedWordCount):
                    UpdateScoreAndTotal();
                    break;
            }
        }

        public SpeechDataPoint DataPoint => m_dataPoint;
        public int Level => m_dataPoint?.Level ?? 0;
        public bool IsMasked => m_dataPoint?.IsMasked ?? false;
        public int? MaskingLevel => m_dataPoint?.MaskingLevel;

        public int Total
        {   get => m_total;
            private set => SetProperty(value, ref m_total);
        }

        public int Correct
        {   get => m_correct;
            private set => SetProperty(value, ref m_correct);
        }

        public int Score
        {   get => m_score;
            private set => SetProperty(value, ref m_score);
        }

        private void UpdateScoreAndTotal()
        {
            if (m_dataPoint == null)
                return;

            Total = m_dataPoint.GetCount();
            Correct = m_dataPoint.GetCorrectCount();
            // Math.Round defaults to banker's rounding, so a score of 72.5 becomes 72 and 73.5
            // becomes 74.
            Score = (int)Math.Round(m_dataPoint.GetScore());
        }

        public ICommand DeleteWordCommand { get; }
        private void DeleteWord(SpeechWord word)
        {
            m_dataPoint?.Remove(word);
        }

        private int m_total;
        private int m_score;
        private int m_correct;
        private readonly SpeechDataPoint m_dataPoint;
    }
}
