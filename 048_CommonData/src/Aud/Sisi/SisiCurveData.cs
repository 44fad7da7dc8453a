/*
 * A SISI curve holding data points kept sorted by frequency, plus a threshold type. Cloning copies
 * the base settings, the threshold type and a clone of each point.
 */
using System.Linq;
using System.Windows.Threading;
using Common.Data.Aud.Common;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Aud.Sisi
{
  [JsonObject]
  public class SisiCurveData : BaseAudiometryCurveData<SisiDataPoint>
  {
    public SisiCurveData()
    {
    }

    internal SisiCurveData(Dispatcher dispatcher) : base(dispatcher)
    {
    }

    private ThresholdType m_thresholdType;
    public ThresholdType ThresholdType
    {
      get => m_thresholdType;
      set
      {
        if (IsReadOnly)
          return;
        if (m_thresholdType == value)
          return;
        m_thresholdType = value;
        OnPropertyChanged();
      }
    }

    public void Add(SisiDataPoint dataPoint)
    {
      // Inserts before the first point with a higher frequency, so a point with an equal frequency
      // lands after the existing ones. For example, adding 2000 to 500, 1000, 4000 puts it at
      // index 2.
      var next = this.FirstOrDefault(n => n.Frequency > dataPoint.Frequency);
      if (next == null)
      {
        base.Add(dataPoint);
        return;
      }

      var index = IndexOf(next);
      Insert(index, dataPoint);
    }

    public override object Clone()
    {
      var clone = new SisiCurveData(Dispatcher);
      SetClone(clone);

      clone.ThresholdType = ThresholdType;
      // Iterates over a copy, so adding to the clone cannot disturb the enumeration of this
      // collection.
      var list = this.ToList();
      foreach (var dataPoint in list)
      {
        clone.Add((SisiDataPoint)dataPoint.Clone());
      }

      return clone;
    }
  }
}
