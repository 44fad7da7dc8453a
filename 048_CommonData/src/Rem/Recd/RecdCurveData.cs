using System;
using System.Linq;
using Common.Data.Helpers.Calc;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.JsonConverters;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Math;
using Newtonsoft.Json;

namespace Common.Data.Rem.Recd
{
  /// <summary>
  /// Holds one RECD curve either as measured ear and coupler curves or as predicted values in
  /// EarPoints; CalcRecd caches its result until any point set or IsCalculated changes.
  /// </summary>
  public class RecdCurveData : BaseRemCurveData, IRecdParams
  {
    private static readonly int[] c_frequencies = AudConstants.Frequencies;
    private CouplerType m_couplerType = CouplerType.SoundLevel;
    private ProbePoint[] m_couplerPoints;
    private ProbePoint[] m_earPoints;
    private bool m_isCalculated;
    private GainPoint[] m_recdCache;
    private EarpieceType m_earpieceType;

    #region Calculated Properties

    [JsonIgnore]
    public bool HaveRecd => HaveEar && (HaveCoupler || IsCalculated);

    [JsonIgnore]
    public bool HaveEar => m_earPoints != null && m_earPoints.Length != 0;

    [JsonIgnore]
    public bool HaveCoupler => m_couplerPoints != null && m_couplerPoints.Length != 0;

    [JsonIgnore]
    public bool IsEmpty => (m_couplerPoints == null || m_couplerPoints.Length == 0) &&
                           (m_earPoints == null || m_earPoints.Length == 0);

    #endregion Calculated Properties

    #region Serialized properties

    /// <summary>
    /// True if the recd points are calculated by REM, false if the
    /// points stored are the response curve and the coupler curve of the last measurement
    /// </summary>
    public bool IsCalculated
    {
      get => m_isCalculated;
      set
      {
        if (SetProperty(value, ref m_isCalculated))
          m_recdCache = null;
      }
    }

    public CouplerType CouplerType
    {
      get => m_couplerType;
      set => SetProperty(value, ref m_couplerType);
    }

    public EarpieceType EarpieceType
    {
      get => m_earpieceType;
      set => SetProperty(value, ref m_earpieceType);
    }

    #endregion Serialized Properties

    public void Clear()
    {
      CouplerPoints = null;
      EarPoints = null;
      IsCalculated = false;
      m_recdCache = null;
    }

    #region PointSets

    /// <summary>
    /// The measured coupler curve. Frequencies will be matched to the measured ear curve
    /// </summary>
    public ProbePoint[] CouplerPoints
    {
      get => m_couplerPoints;
      set
      {
        if (SetProperty(value, ref m_couplerPoints))
        {
          m_recdCache = null;
          OnPropertyChanged(nameof(IsEmpty));
          OnPropertyChanged(nameof(HaveCoupler));
          OnPropertyChanged(nameof(HaveRecd));
        }
      }
    }

    /// <summary>
    /// If <see cref="IsCalculated"/> is false, the measured output curve. If
    /// <see cref="IsCalculated"/> is true, the predicted recd values
    /// </summary>
    public ProbePoint[] EarPoints
    {
      get => m_earPoints;
      set
      {
        if (SetProperty(value, ref m_earPoints))
        {
          m_recdCache = null;
          OnPropertyChanged(nameof(IsEmpty));
          OnPropertyChanged(nameof(HaveEar));
          OnPropertyChanged(nameof(HaveRecd));
        }
      }
    }

    /// <summary>
    /// If the coupler points exist, subtract the coupler levels from
    /// the ear points and return the resulting recd values. Otherwise,
    /// just return the ear points. Additionally, cache the results so
    /// that we don't have to recompute them every time we ask.
    /// </summary>
    /// <returns></returns>
    public GainPoint[] CalcRecd()
    {
      // Null means no RECD is available: ear points are required, plus either coupler points or
      // IsCalculated.
      if (!HaveRecd) return null;

      if (m_recdCache != null) return m_recdCache;

      // Predicted values are already the RECD, so the ear output is copied as gain without
      // subtracting anything.
      if (IsCalculated || m_couplerPoints == null)
      {
        m_recdCache = m_earPoints.Select(p => new GainPoint(p.Frequency, p.Output)).ToArray();
        return m_recdCache;
      }

      // Trimming both arrays to their shared frequency range runs before the subtraction so the
      // ear and coupler points cover the same span.
      MatchFrequencies();

      // The coupler is resampled onto the ear frequencies, so index i refers to the same frequency
      // in both arrays.
      ProbePoint[] normCoupler = GetNormalizedCoupler();
      GainPoint[] recd = new GainPoint[m_earPoints.Length];
      for (int i = 0; i < m_earPoints.Length; i++)
      {
        recd[i] = new GainPoint(m_earPoints[i].Frequency, m_earPoints[i].Output - normCoupler[i].Output);
      }

      m_recdCache = recd;
      return recd;
    }

    #endregion PointSets

    /// <summary>
    /// Matches frequencies of coupler and ear point arrays.
    /// </summary>
    private void MatchFrequencies()
    {
      if (m_earPoints == null || m_couplerPoints == null || m_earPoints.Length == 0 || m_couplerPoints.Length == 0)
        return;

      // Keeps only the overlap, for example ear 125 to 8000 Hz and coupler 250 to 6000 Hz both
      // become 250 to 6000 Hz; the ear points are replaced without change notification.
      int firstFreq = Math.Max(m_earPoints.First().Frequency, m_couplerPoints.First().Frequency);
      int lastFreq = Math.Min(m_earPoints.Last().Frequency, m_couplerPoints.Last().Frequency);

      m_earPoints = Calc.Trim(m_earPoints, firstFreq, lastFreq);
      m_couplerPoints = Calc.Trim(m_couplerPoints, firstFreq, lastFreq);
    }

    /// <summary>
    /// If the coupler points exist, subtract the coupler levels from
    /// the ear points and return the resulting recd values. Otherwise,
    /// just return the ear points. 
    /// </summary>
    /// <returns></returns>
    public ProbePoint[] CalcRecdPoints()
    {
      if (!HaveRecd) return null;

      // Without a coupler the RECD is the ear output itself, so the coupler level is set to 0 in
      // each point.
      if (m_couplerPoints == null)
      {
        return m_earPoints.Select(p => new ProbePoint(p.Frequency, 0, p.Output)).ToArray();
      }
      ProbePoint[] normCoupler = GetNormalizedCoupler();
      ProbePoint[] recd = new ProbePoint[m_earPoints.Length];

      for (int i = 0; i < m_earPoints.Length; i++)
      {
        recd[i] = new ProbePoint(m_earPoints[i].Frequency, normCoupler[i].Output, m_earPoints[i].Output);
      }
      return recd;
    }

    /// <summary>
    /// Store the given points as a predicted recd in this test object,
    /// or clear it if there are no points.
    /// </summary>
    public void SetRecdPoints(ProbePoint[] points)
    {
      // An empty or null set clears everything, including IsCalculated, rather than storing an
      // empty prediction.
      if (points == null || points.Length == 0)
      {
        Clear();
        return;
      }
      SetPredictedRecd(points.Select(p => new GainPoint(p.Frequency, p.Gain)).ToArray());
    }

    /// <summary>
    /// Store the predicted RECD and just set EarPoints and IsCalculated.
    /// </summary>
    /// <param name="points"></param>
    public void SetPredictedRecd(GainPoint[] points)
    {
      // The coupler is dropped before EarPoints is set, so HaveRecd depends on IsCalculated alone.
      IsCalculated = true;
      CouplerPoints = null;

      if (points == null)
      {
        EarPoints = null;
        m_recdCache = null;
        return;
      }

      EarPoints = points.Select(p => new ProbePoint(p.Frequency, 0, p.Gain)).ToArray();
      CreateTime = DateTime.Now;
      // The cache is set last because setting EarPoints above resets it to null.
      m_recdCache = points;
    }

    /// <summary>
    /// Add a recd point to the EarPoints list.
    /// </summary>
    /// <param name="point"></param>
    public void AddRecdPoint(GainPoint point)
    {
      // The ear outputs are converted to RECD values by subtracting the coupler before the data is
      // marked as predicted; this happens only when both arrays have the same length.
      if (!IsCalculated)
      {
        NormalizeRecd();
        IsCalculated = true;
      }
      
      // Delete the coupler points, since the result will now
      // be a recd.
      CouplerPoints = null;
      m_recdCache = null;

      // If the frequencies are not all from AudConstants.Frequencies, then fix them
      if (m_earPoints == null || m_earPoints.Any(p => !c_frequencies.Contains(p.Frequency)))
      {
        // Resamples onto the standard frequency grid; when there are no ear points, zero-level
        // points are created at every standard frequency.
        m_earPoints = MakeSameSize(c_frequencies, m_earPoints);
      }

      // Now find the contiguous match and insert there
      int index = Array.FindIndex(m_earPoints, p => p.Frequency == point.Frequency);
      if (index >= 0)
      {
        // An existing frequency is overwritten in place, so no duplicates are added.
        m_earPoints[index].Output = point.Gain;
        m_earPoints[index].Input = 0;
      }
      else
      {
        Array.Resize(ref m_earPoints, m_earPoints.Length + 1);
        m_earPoints[m_earPoints.Length - 1] = new ProbePoint(point.Frequency, 0, point.Gain);
        // A new off-grid frequency is appended and then sorted, keeping the points in ascending
        // frequency order.
        Array.Sort(m_earPoints, (f1, f2) => f1.Frequency.CompareTo(f2.Frequency));
      }
      CreateTime = DateTime.Now;
      // Notification is raised by hand because the array was changed directly rather than through
      // the EarPoints setter.
      OnPropertyChanged(nameof(EarPoints));
    }

    public bool DeleteRecdPoint(int frequency)
    {
      // With no ear points there is nothing to delete, and the coupler points are kept.
      if (m_earPoints == null)
        return false;

      if (!IsCalculated)
      {
        NormalizeRecd();
        IsCalculated = true;
      }

      // Delete the coupler points, since the result will now
      // be a recd.
      CouplerPoints = null;
      m_recdCache = null;

      // If the frequencies are not all from AudConstants.Frequencies, then fix them
      if (m_earPoints.Any(p => !c_frequencies.Contains(p.Frequency)))
      {
        m_earPoints = MakeSameSize(c_frequencies, m_earPoints);
      }

      // Find the point to be deleted:
      int index = Array.FindIndex(m_earPoints, p => p.Frequency == frequency);
      // Returns false, and changes no points, when the frequency is not present.
      if (index < 0)
      {
        return false;
      }

      ProbePoint[] resizedArray = new ProbePoint[m_earPoints.Length - 1];

      int writeIndex = 0;
      for (int readIndex = 0; readIndex < m_earPoints.Length; readIndex++)
      {
        // Skip the point to be deleted
        if (m_earPoints[readIndex].Frequency != frequency)
        {
          resizedArray[writeIndex] = m_earPoints[readIndex];
          writeIndex++;
        }
      }

      // Assigned through the property so the RECD and emptiness flags notify listeners.
      EarPoints = resizedArray;
      CreateTime = DateTime.Now;

      return true;
    }

    /// <summary>
    /// Returns the CouplerPoints, but with matching size and frequencies
    /// as the EarPoints
    /// </summary>
    /// <returns></returns>
    public ProbePoint[] GetNormalizedCoupler()
    {
      return MakeSameSize(m_earPoints, m_couplerPoints);
    }

    /// <summary>
    /// Interpolates or fills out the given ProbePoints to match the given frequencies.
    /// </summary>
    /// <param name="frequencies"></param>
    /// <param name="points"></param>
    /// <returns></returns>
    private ProbePoint[] MakeSameSize(int[] frequencies, ProbePoint[] points)
    {
      // With no template there is no grid to resample onto; missing points become zero-level
      // points at each frequency.
      if (frequencies == null) return null;
      if (points == null) return frequencies.Select(f => new ProbePoint(f, 0, 0)).ToArray();

      // The points are returned unchanged, not copied, when the count and band density already
      // match.
      if (frequencies.Length == points.Length &&
          Calc.BandsPerOctave(frequencies) == Calc.BandsPerOctave(points))
        return points;

      ProbePoint[] newPoints = new ProbePoint[frequencies.Length];
      int[] pFreqs = points.Select(p => p.Frequency).ToArray();
      // Missing frequencies are interpolated on a log frequency scale, separately for input and
      // output.
      LogInterpolator pInputInterp = new LogInterpolator(pFreqs, points.Select(p => p.Input).ToArray());
      LogInterpolator pOutputInterp = new LogInterpolator(pFreqs, points.Select(p => p.Output).ToArray());

      for (int i = 0; i < frequencies.Length; i++)
      {
        int freq = frequencies[i];
        newPoints[i] = new ProbePoint(freq, pInputInterp[freq], pOutputInterp[freq]);
      }
      return newPoints;
    }

    /// <inheritdoc cref="MakeSameSize(int[],Common.Interfaces.Core.Common.ProbePoint[])"/>
    private ProbePoint[] MakeSameSize(ProbePoint[] template, ProbePoint[] points)
    {
      if (template == null) return null;
      return MakeSameSize(template.Select(p => p.Frequency).ToArray(), points);
    }

    /// <summary>
    /// If the coupler and ear points are equal length arrays, then remove the
    /// coupler level from the ear points and zero the coupler points.
    /// </summary>
    private void NormalizeRecd()
    {
      // Leaves the data untouched when the lengths differ, since the points could not be paired by
      // index.
      if (m_earPoints == null || m_couplerPoints == null || m_earPoints.Length != m_couplerPoints.Length)
        return;

      for (int i = 0; i < m_earPoints.Length; i++)
      {
        m_earPoints[i].Output -= m_couplerPoints[i].Output;
        m_couplerPoints[i].Output = 0;
        m_couplerPoints[i].Input -= m_couplerPoints[i].Input;
        m_couplerPoints[i].Input = 0;
      }
    }

    /// <summary>
    /// Copies the fields from another params.
    /// </summary>
    /// <param name="recdParams"></param>
    public void SetParams(IRecdParams recdParams)
    {
      // Copies only the settings, not any point data.
      if (recdParams is null) return;
      IsCalculated = recdParams.IsCalculated;
      CouplerType = recdParams.CouplerType;
      EarpieceType = recdParams.EarpieceType;
    }
  }
}
