/*
 * One QuickSIN sentence, holding its text and per-word scoring as a bit mask in which bit i set
 * means word i is marked. Score is the count of set bits and is kept in step with the mask in both
 * directions: setting ScoreMask recounts Score, and setting Score rebuilds the mask from the
 * lowest bits. GetWords splits the text on spaces, strips the leading "&" that flags scoreable
 * words, and reads each word's mark from the mask.
 */
using Common.Data.Helpers;
using Newtonsoft.Json;

namespace Common.Data.Aud.QuickSin
{
  public class QuickSinSentenceData : ObservableData
  {
    private string m_text;
    private bool m_isScored;
    private int m_scoreMask;
    private int m_score;

    public QuickSinSentenceData()
    {
    }

    public QuickSinSentenceData(string text)
    {
      m_text = text;
    }

    /// <summary>
    /// Copies the fields directly without raising notifications; a null argument throws.
    /// </summary>
    public QuickSinSentenceData(QuickSinSentenceData data)
    {
      m_text = data.Text;
      m_isScored = data.IsScored;
      m_scoreMask = data.ScoreMask;
      m_score = data.Score;
    }

    [JsonProperty]
    public string Text
    {
      get => m_text;
      private set => m_text = value;
    }

    public bool IsScored
    {
      get => m_isScored;
      set => SetProperty(value, ref m_isScored);
    }

    /// <summary>
    /// Score is not serialized but the mask is, so on load Score is rebuilt from it through the
    /// ScoreMask setter.
    /// </summary>
    [JsonIgnore]
    public int Score
    {
      get => m_score;
      set
      {
        if (Score == value)
          return;
        m_score = value;
        m_scoreMask = 0;
        var i = 0;
        var num = 1;
        // For example, Score 3 sets the mask to 0b111 (7), and a zero or negative value leaves it
        // 0. Only the count survives, so which words were marked is lost.
        while (i < value)
        {
          m_scoreMask |= num;
          i++;
          num <<= 1;
        }

        OnPropertyChanged(nameof(Score));
        OnPropertyChanged(nameof(ScoreMask));
      }
    }

    public int ScoreMask
    {
      get => m_scoreMask;
      set
      {
        if (SetProperty(value, ref m_scoreMask))
        {
          UpdateScore();
        }
      }
    }

    public void SetScore(int index, bool isScored)
    {
      // The sentence is marked as scored even when a bit is being cleared. For example, index 2 on
      // mask 1 gives mask 5 and Score 2.
      if (isScored)
        ScoreMask |= 1 << index;
      else
        ScoreMask &= ~(1 << index);
      IsScored = true;
    }

    public bool GetScore(int index)
    {
      return (m_scoreMask & (1 << index)) != 0;
    }

    private void UpdateScore()
    {
      // Counts set bits by clearing the lowest one on each pass: mask 6 (binary 110) takes two
      // passes, giving Score 2.
      var bits = 0;
      var mask = m_scoreMask;
      while (mask != 0)
      {
        mask &= mask - 1;
        bits++;
      }

      m_score = bits;
      OnPropertyChanged(nameof(Score));
    }

    public void Clear()
    {
      IsScored = false;
      // Going through the setter makes Score drop to 0 with notifications.
      ScoreMask = 0;
    }

    public void CopyScoreFrom(QuickSinSentenceData data)
    {
      if (data == null) return;
      IsScored = data.IsScored;
      ScoreMask = data.ScoreMask;
    }


    public static Word[] GetWords(string text, QuickSinSentenceData sentenceData = null)
    {
      // Empty or null text returns null, not an empty array.
      if (string.IsNullOrEmpty(text)) return null;
      var parts = text.Split(' ');
      var words = new Word[parts.Length];
      for (var i = 0; i < parts.Length; i++)
      {
        var part = parts[i];
        // Word i maps to bit i, counting every space-separated part whether scoreable or not.
        // Repeated spaces produce empty words that still take an index.
        var isScoreable = part.StartsWith("&");
        if (isScoreable)
        {
          part = part.Substring(1);
        }

        words[i] = new Word
        {
          Text = part,
          IsScoreable = isScoreable,
          IsScored = sentenceData?.GetScore(i) ?? false
        };
      }

      return words;
    }

    public Word[] GetWords()
    {
      return GetWords(Text, this);
    }

    public struct Word
    {
      public string Text { get; set; }

      public bool IsScoreable { get; set; }

      public bool IsScored { get; set; }
    }
  }
}
