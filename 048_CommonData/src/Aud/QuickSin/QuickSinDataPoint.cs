/*
 * One QuickSIN result: the ear, levels, list name and type, aided flag, set number, transducer and
 * a list of scored sentences. The point listens to changes of the sentence collection and, through
 * a property observer, to each sentence's Score, and after either it recomputes its own Score as
 * the sum of the sentence scores. SnrLoss and Severity are derived from Score and are re-notified
 * whenever it changes. Dispose detaches both listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Data.Aud.Common;
using Common.Data.Helpers;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Aud.QuickSin
{
  public class QuickSinDataPoint : ObservableData, IDisposable, ICloneable
  {
    private Earside m_earside;
    private int m_level;
    private int? m_level2;
    private readonly ObservableCollection<QuickSinSentenceData> m_sentences = new ObservableCollection<QuickSinSentenceData>();
    private bool m_isAided;
    private string m_listName;
    private double m_score;
    private int? m_setNumber;
    private QuickSinListType m_type;
    private readonly CollectionElementPropertyObserver<QuickSinSentenceData> m_sentenceDataPropertyObserver;
    private TransducerData m_transducerData;

    public QuickSinDataPoint()
    {
      // Both listeners are attached in the constructor, before any sentence can be added, so that
      // additions, removals and per-sentence score changes all reach UpdateScore.
      m_sentences.CollectionChanged += OnSentenceCollectionChanged;
      m_sentenceDataPropertyObserver = new CollectionElementPropertyObserver<QuickSinSentenceData>(m_sentences,
        OnSentenceDataChanged);
    }

    private void OnSentenceDataChanged(object sender, PropertyChangedEventArgs args)
    {
      // Only a sentence's Score change triggers recomputation; other properties such as IsScored
      // do not.
      switch (args.PropertyName)
      {
        case nameof(QuickSinSentenceData.Score):
          UpdateScore();
          break;
      }
    }

    private void OnSentenceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
    {
      UpdateScore();
    }

    public Earside Earside
    {
      get => m_earside;
      set => SetProperty(value, ref m_earside);
    }

    public int Level
    {
      get => m_level;
      set => SetProperty(value, ref m_level);
    }

    public int? Level2
    {
      get => m_level2;
      set => SetProperty(value, ref m_level2);
    }

    public string ListName
    {
      get => m_listName;
      set => SetProperty(value, ref m_listName);
    }

    public bool IsAided
    {
      get => m_isAided;
      set => SetProperty(value, ref m_isAided);
    }

    public QuickSinListType Type
    {
      get => m_type;
      set => SetProperty(value, ref m_type);
    }

    public IList<QuickSinSentenceData> Sentences => m_sentences;

    public void Clear()
    {
      m_sentences.Clear();
      Score = 0;
    }

    [JsonIgnore]
    public double Score
    {
      get => m_score;
      set
      {
        // The derived values are re-notified only when Score really changes.
        if (SetProperty(value, ref m_score))
        {
          OnPropertyChanged(nameof(SnrLoss));
          OnPropertyChanged(nameof(Severity));
        }
      }
    }

    private void UpdateScore()
    {
      // For example, sentences scoring 5, 4 and 3 give a Score of 12; an empty list gives 0.
      Score = m_sentences.Sum(n => n.Score);
    }

    [JsonIgnore]
    public double SnrLoss => 25.5 - Score;

    [JsonIgnore]
    public QuickSinSeverity Severity
    {
      get
      {
        // Bounds are exclusive: 3 is Mild, 7 Moderate, 15 Severe; 5.5 gives Mild.
        var result = SnrLoss;
        // A negative loss also falls in Normal.
        if (result < 3)
          return QuickSinSeverity.Normal;
        if (result < 7)
          return QuickSinSeverity.Mild;
        if (result < 15)
          return QuickSinSeverity.Moderate;
        return QuickSinSeverity.Severe;
      }
    }

    public int? SetNumber
    {
      get => m_setNumber;
      set => SetProperty(value, ref m_setNumber);
    }

    /// <summary>
    /// Clone assigns this field by reference after the helper's copy.
    /// </summary>
    [CloneIgnore]
    public TransducerData TransducerData
    {
      get => m_transducerData;
      set
      {
        if (m_isReadOnly) return;
        SetProperty(value, ref m_transducerData);
      }
    }

    /// <summary>
    /// After this, sentence changes no longer update Score.
    /// </summary>
    public void Dispose()
    {
      m_sentenceDataPropertyObserver.Dispose();
      m_sentences.CollectionChanged -= OnSentenceCollectionChanged;
    }

    public override object Clone()
    {
      var data = (QuickSinDataPoint)CloneHelper.CloneObject(this);
      data.m_transducerData = m_transducerData;
      // Sentences are copied one by one only when the helper produced none, so a helper that
      // already copied the list does not leave duplicates. Each sentence is copied through the
      // helper rather than shared.
      if (m_sentences.Count > 0 && data.m_sentences.Count == 0)
      {
        foreach (var sentence in m_sentences)
        {
          data.m_sentences.Add((QuickSinSentenceData)CloneHelper.CloneObject(sentence));
        }
      }

      return data;
    }
  }
}
