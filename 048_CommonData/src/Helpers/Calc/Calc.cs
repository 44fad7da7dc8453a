/*
 * Static numeric helpers for level values, mainly in dB, and log-spaced frequency data. They
 * convert between dB and linear amplitude or power, map band indices to frequencies, and turn
 * octave bandwidths into frequency ranges. They also interpolate, search and average sequences,
 * sum power, and smooth ProbePoint and GainPoint arrays. Most routines read data through a count
 * plus a Func<int, double> indexer, and the list and array overloads only wrap those routines in
 * lambdas. Level sums convert each dB value with Db2Pow, add or average in the power domain, and
 * convert back with Pow2Db, which uses DB_DC_OFFSET as the floor for non-positive power. The
 * running averages need an alpha from GetAveragingAlpha first, and they start from a NaN old
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc
{
  public static partial class Calc
  {
    #region Members

    /// <summary>
    /// Floor level in dB. Amp2Db and Pow2Db return it for zero or negative input, and Db2Amp and
    /// Db2Pow map it, or anything lower, back to exactly 0, so a linear 0 survives the round trip.
    /// </summary>
    public const double DB_DC_OFFSET = -500;
    public const double AMP_DC_OFFSET = 0.0000000000000000000000001;
    public const double POW_DC_OFFSET = 1e-50;

    /// <summary>
    /// An alpha of 1 makes the average updates return the new value unchanged, because old + 1 *
    /// (new - old) = new.
    /// </summary>
    public const double NoAveragingAlpha = 1;
    public const double FastAveragingReachFactor = 0.99;
    /// <summary>
    /// Equals 1 - 1/e, so 1 / (1 - reach) is e and GetAveragingAlpha reduces to 1 -
    /// exp(-samplingTime / time), the usual time-constant form.
    /// </summary>
    public const double DefaultAveragingReachFactor = 0.6321205588285577;

    /// <summary>
    /// Passes the array element by reference, so the action can change the stored element in place;
    /// ForEach relies on this.
    /// </summary>
    public delegate void PointAction<TPoint>(ref TPoint point);

    #endregion

    #region Methods

    /// <summary>
    /// Running median, or another rank, over an odd window. It reads values through getValue and
    /// writes them through putValue. Returns false and writes nothing when the window gives no
    /// half-width. windowWeight picks the sorted rank to output and must be less than the window
    /// size.
    /// </summary>
    public static bool MedianSmooth(int window, int count, Func<int, double> getValue, Action<int, double> putValue, int? windowWeight = null)
    {
      // Forces the window to be odd, so 4 becomes 5 and 5 stays 5. A window of 0 or 1 becomes 1,
      // its half-width is 0, and the method returns false.
      window |= 1;
      var windowOffset = window / 2;
      if (windowOffset == 0)
        return false;
      // By default the rank is the middle of the sorted window, which is the median. A different
      // rank gives a lower or upper order statistic instead.
      var thisWindowWeight = windowWeight ?? windowOffset;
      var window_values = new double[window];
      // Each window starts at i and its result goes to the centre i + windowOffset. For window 5
      // and count 10, centres 2 to 7 are written. Later windows are read after earlier writes, so
      // if both delegates share one buffer, those windows include centres that were already
      // filtered.
      for (var i = 0; i < count - window + 1; i++)
      {
        for (var w = 0; w < window; w++)
          window_values[w] = getValue(i + w);
        Array.Sort(window_values);
        putValue(i + windowOffset, window_values[thisWindowWeight]);
      }

      // The first and last windowOffset positions have no full window and are copied through
      // unchanged; with window 5 and count 10 these are 0, 1, 8 and 9. This also runs when count
      // is smaller than the window and the main loop does nothing.
      for (var i = 0; i < windowOffset; i++)
      {
        putValue(i, getValue(i));
        putValue(count - i - 1, getValue(count - i - 1));
      }

      return true;
    }

    /// <summary>
    /// Rounds midpoints away from zero, so 2.5 gives 3 and -2.5 gives -3, where banker's rounding
    /// would give 2 and -2.
    /// </summary>
    public static double Round(double value, int fractionDigits = 0)
        => Math.Round(value, fractionDigits, MidpointRounding.AwayFromZero);

    public static int RoundI(double value)
        => (int)Math.Round(value, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Amplitude scale, 20 dB per decade. For example, 6 dB gives about 1.995 and -20 dB gives 0.1.
    /// </summary>
    public static double Db2Amp(double value) => value <= DB_DC_OFFSET ? 0 : Math.Pow(10, value / 20.0);
    public static double Amp2Db(double value) => value > 0 ? 20 * Math.Log10(value) : DB_DC_OFFSET;

    /// <summary>
    /// Power scale, 10 dB per decade. For example, 10 dB gives 10 and 3 dB gives about 1.995.
    /// </summary>
    public static double Db2Pow(double value) => value <= DB_DC_OFFSET ? 0 : Math.Pow(10, value / 10.0);
    public static double Pow2Db(double value) => value > 0 ? 10 * Math.Log10(value) : DB_DC_OFFSET;

    /// <summary>
    /// Log-spaced band grid anchored at startFrequency. With the defaults, index 24 is 250 Hz,
    /// index 0 is 125 Hz and index -24 is 62.5 Hz.
    /// </summary>
    public static double Index2Frequency(int index, int bandsPerOctave = 24, double startFrequency = 125)
        => startFrequency * Math.Pow(2, (double)index / bandsPerOctave);
    /// <summary>
    /// Inverse of Index2Frequency, rounded to the nearest band. For example, 177 Hz gives 24 *
    /// log2(1.416), about 12.04, so the result is 12.
    /// </summary>
    public static int Frequency2Index(double frequency, int bandsPerOctave = 24, double startFrequency = 125)
        => RoundI(bandsPerOctave * Math.Log(frequency / startFrequency, 2));

    /// <summary>
    /// For example, 20 Hz to 20 kHz gives log2(1000), about 9.97 octaves.
    /// </summary>
    public static double NumberOfOctaves(double minFrequency, double maxFrequency)
        => Math.Log(maxFrequency / minFrequency, 2);
    
    /// <summary>
    /// Takes the first and last points as the low and high ends. Null or single-point lists give 0.
    /// </summary>
    public static double NumberOfOctaves(IList<ProbePoint> points)
    {
      if (points == null || points.Count < 2)
        return 0;

      return NumberOfOctaves(points[0].Frequency, points[points.Count - 1].Frequency);
    }

    /// <summary>
    /// Counts both endpoints: the octave span times the bands is truncated, then 1 is added. For
    /// example, 125 to 250 Hz at 24 bands gives 25.
    /// </summary>
    public static int NumberOfFrequencies(double minFrequency, double maxFrequency, int bandsPerOctave)
        => (int)(Math.Log(maxFrequency / minFrequency, 2) * bandsPerOctave) + 1;

    /// <summary>
    /// Returns 0 for equal bounds, where the log would be 0 and the division would fail. Otherwise
    /// it divides the count by the octave span; for example, 241 points over 20 to 20480 Hz (10
    /// octaves) gives 24.1, rounded to 24.
    /// </summary>
    public static int BandsPerOctave(int totalCount, double minFrequency, double maxFrequency)
        => minFrequency == maxFrequency ? 0 : RoundI(totalCount / Math.Log(maxFrequency / minFrequency, 2));

    /// <summary>
    /// These overloads take the first and last elements as the range ends, so the list must hold at
    /// least one element and be ordered by frequency.
    /// </summary>
    public static int BandsPerOctave(IList<int> frequencies)
          => BandsPerOctave(frequencies.Count, frequencies[0], frequencies[frequencies.Count - 1]);
    public static int BandsPerOctave(IList<ProbePoint> points)
        => BandsPerOctave(points.Count, points[0].Frequency, points[points.Count - 1].Frequency);
    public static int BandsPerOctave(IList<GainPoint> points)
        => BandsPerOctave(points.Count, points[0].Frequency, points[points.Count - 1].Frequency);

    /// <summary>
    /// Recalculate frequency and bandwidth in octaves to maxFrequency and minFrequency
    /// with restrictions from 20Hz to 20kHz.
    /// </summary>
    public static (double minFrequency, double maxFrequency) BandwidthToFrequency(double frequency, double bandwidth)
    {
      // The bandwidth is split evenly on a log scale around the centre. One octave at 1000 Hz
      // gives the factor sqrt(2), so the range is about 707.1 to 1414.2 Hz before the 20 Hz to 20
      // kHz clamp.
      var rangeFactor = Math.Pow(2, 0.5 * bandwidth);
      var minFrequency = frequency / rangeFactor;
      var maxFrequency = frequency * rangeFactor;
      return (Math.Max(20, minFrequency), Math.Min(20000, maxFrequency));
    }

    /// <summary>
    /// Recalculate frequency and bandwidth in octaves to maxFrequency and minFrequency
    /// with restrictions from 20Hz to 20kHz.
    /// </summary>
    public static (int minFrequency, int maxFrequency) BandwidthToFrequency(int frequency, double bandwidth)
    {
      // Integer variant: the lower edge is floored and the upper edge ceiled, so the range never
      // shrinks. For 1/12 octave at 1000 Hz the factor is 2^(1/24), about 1.0293, which gives 971
      // to 1030 after rounding.
      var rangeFactor = Math.Pow(2, 0.5 * bandwidth);
      var minFrequency = frequency / rangeFactor;
      var maxFrequency = frequency * rangeFactor;
      return (Math.Max(20, (int)Math.Floor(minFrequency)), Math.Min(20000, (int)Math.Ceiling(maxFrequency)));
    }

    /// <summary>
    /// Recalculate bandwidth and center frequency in octaves to cutoff frequency.
    /// </summary>
    public static double FrequencyToBandwidth(double centerFrequency, double cutoffFrequency)
        => Math.Abs(Math.Log(centerFrequency / cutoffFrequency, 2) * 2);

    /// <summary>
    /// Interpolates a value for key given two known points (key1, value1) and (key2, value2).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Interpolate(double key, double key1, double value1, double key2, double value2)
        => key == key1 ? value1 : (key == key2 ? value2 : value1 + (value2 - value1) / (key2 - key1) * (key - key1));

    /// <summary>
    /// Interpolates a value for key given two known points (key1, value1) and (key2, value2).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double LogInterpolate(double key, double key1, double value1, double key2, double value2)
    {
      // Exact key matches return the stored value directly, without arithmetic error. This also
      // covers key1 == key2 == key, where the slope would be 0/0.
      if (key == key1)
        return value1;

      if (key == key2)
        return value2;

      // Interpolates linearly in ln(key), which is a straight line on a log frequency axis. For
      // example, between (100, 0) and (1000, 10), key 316.2 gives about 5. All keys must be
      // positive.
      key = Math.Log(key);
      key1 = Math.Log(key1);
      key2 = Math.Log(key2);
      return value1 + (value2 - value1) / (key2 - key1) * (key - key1);
    }

    /// <summary>
    /// The brute-force predicate version of the iteration over the array elements.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ForEach<TPoint>(TPoint[] points, PointAction<TPoint> actionPredicate)
    {
      // Each element is passed by ref, so the action changes the array slot itself.
      for (var i = 0; i < points.Length; i++)
        actionPredicate(ref points[i]);
    }

    /// <summary>
    /// The brute-force predicate version of the iteration over the array elements with condition.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ForEach<TPoint>(TPoint[] points, Func<TPoint, bool> conditionPredicate, PointAction<TPoint> actionPredicate)
    {
      // The condition receives the element by value, and only the action gets the reference.
      for (var i = 0; i < points.Length; i++)
        if (conditionPredicate(points[i]))
          actionPredicate(ref points[i]);
    }

    /// <summary>
    /// The brute-force sum of the iteration over the array elements.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Sum(int count, Func<int, double> valuePredicate)
    {
      var accumulator = 0d;
      for (var i = 0; i < count; i++)
        accumulator += valuePredicate(i);
      return accumulator;
    }

    /// <summary>
    /// The brute-force search of the index of the first array element with the maximum value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int MaxIndex(int count, Func<int, double> valuePredicate, int startIndex = 0)
    {
      // Strict > keeps the first of equal maxima. The result is -1 when startIndex >= count, and
      // NaN values never win because comparisons with NaN are false.
      var current = double.MinValue;
      var index = -1;
      for (var i = startIndex; i < count; i++)
      {
        var value = valuePredicate(i);
        if (value > current)
        {
          current = value;
          index = i;
        }
      }
      return index;
    }

    /// <summary>
    /// The brute-force search of the index of the first array element with the minimum value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int MinIndex(int count, Func<int, double> valuePredicate, int startIndex = 0)
    {
      // Strict < keeps the first of equal minima. The result is -1 when no index is scanned.
      var current = double.MaxValue;
      var index = -1;
      for (var i = startIndex; i < count; i++)
      {
        var value = valuePredicate(i);
        if (value < current)
        {
          current = value;
          index = i;
        }
      }
      return index;
    }

    /// <summary>
    /// The brute force search of the first array element with the minimum distance from the targer value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int FindClosest(int count, double closestTo, Func<int, double> valuePredicate, int startIndex = 0)
    {
      // Ties in distance keep the earliest index. The result is -1 for an empty range.
      var current = double.MaxValue;
      var index = -1;
      for (var i = startIndex; i < count; i++)
      {
        var distance = Math.Abs(closestTo - valuePredicate(i));
        if (distance < current)
        {
          current = distance;
          index = i;
        }
      }
      return index;
    }

    /// <summary>
    /// The linear search of the element closest to the specified value in ascending sorted keys.
    /// </summary>    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int FindClosestSorted(int count, double compareTo, Func<int, double> getValue, int startIndex = 0)
    {
      // Stops at the first value at or above compareTo and then compares it with its predecessor.
      // For keys 100, 200, 300 and target 180, it returns index 1 (distance 20 against 80); for
      // target 140 it returns index 0 (distance 40 against 60). A tie favours the upper element.
      for (var i = startIndex; i < count; i++)
      {
        var value = getValue(i);
        if (value >= compareTo)
        {
          if (i < 1)
            return i;

          // The predecessor is read even when i equals startIndex, so the element just before
          // startIndex can be returned.
          if (Math.Abs(getValue(i - 1) - compareTo) < Math.Abs(value - compareTo))
            return i - 1;

          return i;
        }
      }
      // If every value is below the target, the last element is the closest. The result is -1 only
      // when the scanned range is empty.
      return count > startIndex ? count - 1 : -1;
    }

    /// <summary>
    /// The brute-force search of the first array element with the key equal or greater than the wanted key value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double? FindPoint(int count, double key, Func<int, double> keyPredicate, Func<int, double> valuePredicate, bool islogarithmic = false, bool extrapolate = false)
    {
      // Keys are expected in ascending order: the scan finds the first key at or above the
      // requested key, which brackets it with the previous element.
      var index = -1;
      for (var i = 0; i < count; i++)
        if (keyPredicate(i) >= key)
        {
          index = i;
          break;
        }

      // The key lies above every stored key. Extrapolation holds the last value flat; without it
      // the result is null.
      if (index < 0)
        return extrapolate ? valuePredicate(count - 1) : (double?)null;

      if (keyPredicate(index) == key)
        return valuePredicate(index);

      // The key lies below the first stored key. The first value is held when extrapolating;
      // otherwise the result is null.
      if (index == 0)
        return extrapolate ? valuePredicate(0) : (double?)null;

      return islogarithmic
          ? LogInterpolate(key, keyPredicate(index - 1), valuePredicate(index - 1), keyPredicate(index), valuePredicate(index))
          : Interpolate(key, keyPredicate(index - 1), valuePredicate(index - 1), keyPredicate(index), valuePredicate(index));
    }

    /// <summary>
    /// The brute-force search of the maximum value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Max(int count, Func<int, double> valuePredicate)
        => valuePredicate(MaxIndex(count, valuePredicate));
    /// <summary>
    /// The brute-force search of the minimum value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Min(int count, Func<int, double> valuePredicate)
        => valuePredicate(MinIndex(count, valuePredicate));

    /// <summary>
    /// Brute-force RMS.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Rms(int count, Func<int, double> valuePredicate)
    {
      // Despite the name, this adds up linear power and does not take a mean. Two points at 0 dB
      // give 1 + 1 = 2, or about 3.01 dB. With count 0 the result is Pow2Db(0), which is
      // DB_DC_OFFSET.
      var accumulator = 0d;
      for (var i = 0; i < count; i++)
        accumulator += Db2Pow(valuePredicate(i));

      return Pow2Db(accumulator); // total power converted to db
    }

    /// <summary>
    /// Brute-force RMS Average.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double RmsAverage(int count, Func<int, double> valuePredicate)
    {
      // Mean power in dB: two points at 0 dB average to power 1, which is 0 dB. With count 0 the
      // quotient is NaN, which fails value > 0 in Pow2Db, so the result is DB_DC_OFFSET.
      var accumulator = 0d;
      for (var i = 0; i < count; i++)
        accumulator += Db2Pow(valuePredicate(i));

      return Pow2Db(accumulator / count); // total average power converted to db
    }
    /// <summary>
    /// Brute-force RMS.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Rms(IList<ProbePoint> points, ProbePoint.Type type = ProbePoint.Type.Input)
    {
      // A null or empty list returns 0 here, not DB_DC_OFFSET.
      var count = points == null ? 0 : points.Count;
      if (count == 0)
        return 0;

      var accumulator = 0d;
      for (var i = 0; i < count; i++)
        accumulator += Db2Pow(points[i].GetValue(type));

      accumulator = Pow2Db(accumulator);
      return accumulator;
    }

    /// <summary>
    /// Brute-force RMS.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double RmsRange(IList<ProbePoint> points, ProbePoint.Type type = ProbePoint.Type.Input, double minFreq = 0, double maxFreq = 0)
    {
      // A bound of 0 means the matching end of the list. The loop stops at the first point above
      // maxFreq, so points must be sorted by frequency. If the list is not empty but no point
      // falls in the range, the result is DB_DC_OFFSET.
      var count = points == null ? 0 : points.Count;
      if (count == 0)
        return 0;

      var accumulator = 0d;
      if (minFreq == 0)
        minFreq = points[0].Frequency;
      if (maxFreq == 0)
        maxFreq = points[points.Count - 1].Frequency;

      for (var i = 0; i < count && points[i].Frequency <= maxFreq; ++i)
        if (points[i].Frequency >= minFreq)
          accumulator += Db2Pow(points[i].GetValue(type));

      accumulator = Pow2Db(accumulator);
      return accumulator;
    }

    /// <summary>
    /// Brute-force RMS.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Rms(IList<ProbePoint> points, out double inputRms, out double outputRms)
    {
      // Sums the input and output channels in one pass. Both outputs stay 0 for a null or empty
      // list.
      inputRms = outputRms = 0;
      var count = points == null ? 0 : points.Count;
      if (count == 0)
        return;

      for (var i = 0; i < count; i++)
      {
        inputRms += Db2Pow(points[i].Input);
        outputRms += Db2Pow(points[i].Output);
      }

      inputRms = Pow2Db(inputRms);
      outputRms = Pow2Db(outputRms);
    }

    /// <summary>
    /// Brute-force RMS.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void RmsRange(IList<ProbePoint> points, out double inputRms, out double outputRms, double minFreq = 0, double maxFreq = 0)
    {
      inputRms = outputRms = 0;
      var count = points == null ? 0 : points.Count;
      if (count == 0)
        return;

      // When the range covers the whole list, the unfiltered sum gives the same result without the
      // per-point bound checks.
      if (minFreq <= points[0].Frequency && maxFreq >= points[points.Count - 1].Frequency)
      {
        Rms(points, out inputRms, out outputRms);
        return;
      }

      if (minFreq == 0)
        minFreq = points[0].Frequency;
      if (maxFreq == 0)
        maxFreq = points[points.Count - 1].Frequency;

      for (var i = 0; i < count && points[i].Frequency <= maxFreq; ++i)
      {
        if (points[i].Frequency >= minFreq)
        {
          inputRms += Db2Pow(points[i].Input);
          outputRms += Db2Pow(points[i].Output);
        }
      }

      inputRms = Pow2Db(inputRms);
      outputRms = Pow2Db(outputRms);
    }

    /// <summary>
    /// Calculates RMS for the bandwidth in octaves of the center frequency.
    /// The bandwidth 1/12th of the octave is the default value.
    /// </summary>

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void RmsBandwidth(IList<ProbePoint> points, out double inputRms, out double outputRms, double frequency, double bandwidth = 0.08333333333333333)
    {
      // The centre is rounded to whole hertz and the integer BandwidthToFrequency widens the edges
      // outward. At 1000 Hz with the default 1/12 octave, the range is 971 to 1030 Hz, clamped to
      // 20 Hz to 20 kHz.
      var (minFrequency, maxFrequency) = BandwidthToFrequency((int)Math.Round(frequency, MidpointRounding.AwayFromZero), bandwidth);
      RmsRange(points, out inputRms, out outputRms, minFrequency, maxFrequency);
    }

    /// <summary>
    /// Calculates RMS for the bandwidth in octaves of the center frequency.
    /// The bandwidth 1/12th of the octave is the default value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double RmsBandwidth(IList<ProbePoint> points, double frequency, double bandwidth = 0.08333333333333333, ProbePoint.Type type = ProbePoint.Type.Input)
    {
      var (minFrequency, maxFrequency) = BandwidthToFrequency((int)Math.Round(frequency, MidpointRounding.AwayFromZero), bandwidth);
      return RmsRange(points, type, minFrequency, maxFrequency);
    }

    /// <summary>
    /// Brute-Force RMS.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Rms(IList<GainPoint> points)
        => Rms(points.Count, i => points[i].Gain);

    /// <summary>
    /// The brute force RMS for the fixed bandwidth in octaves.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Rms(int count, double frequency, double bandwidth, Func<int, double> frequencyPredicate, Func<int, double> valuePredicate)
    {
      // Unlike RmsRange, this checks every point against both inclusive bounds, so the frequencies
      // do not need to be sorted. If no point matches, the result is DB_DC_OFFSET.
      var (minFrequency, maxFrequency) = BandwidthToFrequency((int)Math.Round(frequency, MidpointRounding.AwayFromZero), bandwidth);
      var accumulator = 0d;
      for (var i = 0; i < count; i++)
      {
        var freqencyFactor = frequencyPredicate(i);
        if (freqencyFactor >= minFrequency && freqencyFactor <= maxFrequency)
          accumulator += Db2Pow(valuePredicate(i));
      }

      return Pow2Db(accumulator); // total power converted to db
    }

    /// <summary>
    /// The brute force RMS Average for the fixed bandwidth in octaves.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double RmsAverage(int count, double frequency, double bandwidth, Func<int, double> frequencyPredicate, Func<int, double> valuePredicate)
    {
      var (minFrequency, maxFrequency) = BandwidthToFrequency((int)Math.Round(frequency, MidpointRounding.AwayFromZero), bandwidth);
      var accumulator = 0d;
      var pcount = 0;
      for (var i = 0; i < count; i++)
      {
        var freqencyFactor = frequencyPredicate(i);
        if (freqencyFactor >= minFrequency && freqencyFactor <= maxFrequency)
        {
          accumulator += Db2Pow(valuePredicate(i));
          pcount++;
        }
      }

      // With no point in the band this returns 0, which avoids dividing by zero, but differs from
      // the DB_DC_OFFSET that Rms returns for an empty band.
      if (pcount == 0)
        return 0;

      return Pow2Db(accumulator / pcount); // total povwer converted to db
    }


    /// <summary>
    /// Brute-Force RMS.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Rms(IList<ProbePoint> points, double frequency, double bandwidth = 0.08333333333333333, Func<int, double> valuePredicate = null)
        => Rms(points.Count, frequency, bandwidth, i => points[i].Frequency, valuePredicate ?? (i => points[i].Output));

    /// <summary>
    /// Brute-Force RMS Average.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double RmsAverage(IList<ProbePoint> points, double frequency, double bandwidth = 0.08333333333333333, Func<int, double> valuePredicate = null)
        => RmsAverage(points.Count, frequency, bandwidth, i => points[i].Frequency, valuePredicate ?? (i => points[i].Output));

    /// <summary>
    /// Brute-Force RMS.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Rms(IList<GainPoint> points, double frequency, double bandwidth = 0.08333333333333333)
        => Rms(points.Count, frequency, bandwidth, i => points[i].Frequency, i => points[i].Gain);

    /// <summary>
    /// Brute-Force RMS Average.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double RmsAverage(IList<GainPoint> points, double frequency, double bandwidth = 0.08333333333333333)
        => RmsAverage(points.Count, frequency, bandwidth, i => points[i].Frequency, i => points[i].Gain);

    /// <summary>
    /// Per-update weight for an exponential average, chosen so that after time / samplingTime
    /// updates a step change is covered by reachFactor. It equals 1 - (1 - reach)^(samplingTime /
    /// time). For example, reach 0.99, sampling 0.1 and time 1 give 1 - 0.01^0.1, about 0.369, and
    /// 0.631^10 leaves 1 % after 10 updates. A time of 0 disables averaging.
    /// </summary>
    public static double GetAveragingAlpha(double time, double samplingTime, double reachFactor = FastAveragingReachFactor)
        => time == 0 ? NoAveragingAlpha : (1 - Math.Pow(1 / (1 - reachFactor), -samplingTime / time));

    /// <summary>
    /// True only for a weight strictly between the two end values: 0 keeps the old value and 1
    /// takes the new one.
    /// </summary>
    public static bool IsAveraging(double averagingAlpha)
        => averagingAlpha != 0 && averagingAlpha != NoAveragingAlpha;

    /// <summary>
    /// A NaN old value marks an empty average, so the first sample is taken as it is. For example,
    /// old 10, new 20 and alpha 0.25 give 12.5.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double AverageLinear(double newValue, double oldValue, double alpha)
        => double.IsNaN(oldValue) ? newValue : oldValue + alpha * (newValue - oldValue);

    /// <summary>
    /// Blends in the power domain rather than in dB. For example, old 0 dB (power 1), new 10 dB
    /// (power 10) and alpha 0.5 give power 5.5, about 7.40 dB, where a plain dB average would give
    /// 5 dB.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double AverageDb(double newValue, double oldValue, double alpha)
    {
      if (double.IsNaN(oldValue))
        return newValue;

      oldValue = Db2Pow(oldValue);
      return Pow2Db(oldValue + alpha * (Db2Pow(newValue) - oldValue));
    }

    /// <summary>
    /// Passes a selector that reads the chosen channel through GetValue(type) for each index.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double? FindPoint(IList<ProbePoint> points, int frequency, ProbePoint.Type type = ProbePoint.Type.Input)
        => FindPoint(points, frequency, i => points[i].GetValue(type));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double? FindPoint(IList<GainPoint> points, int frequency)
        => FindPoint(points, frequency, i => points[i].Gain);

    /// <summary>
    /// Averages the values found at each listed frequency and skips frequencies where FindPoint
    /// returns null. The average is an arithmetic mean of the stored values, not a power average.
    /// If no frequency is found, the result is null.
    /// </summary>
    public static double? CalculateHfa(IEnumerable<int> hfaFrequencies, IList<ProbePoint> points, ProbePoint.Type type = ProbePoint.Type.Input)
    {
      var accumulator = 0d;
      var counter = 0;
      foreach (var frequency in hfaFrequencies)
      {
        var hfa = FindPoint(points, frequency, type);
        if (hfa != null)
        {
          counter++;
          accumulator += hfa.Value;
        }
      }

      return counter == 0 ? (double?)null : accumulator / counter;
    }

    /// <summary>
    /// Adds the same offset to both channels of the referenced point in place.
    /// </summary>
    public static void Add(ref ProbePoint point, double k)
    {
      point.Input += k;
      point.Output += k;
    }

    public static void Subtract(ref ProbePoint point, double k)
    {
      point.Input -= k;
      point.Output -= k;
    }

    public static void Add(ref ProbePoint point, ref ProbePoint addend)
    {
      point.Input += addend.Input;
      point.Output += addend.Output;
    }

    /// <summary>
    /// Adds two levels as power for each channel. For example, 0 dB plus 0 dB gives about 3.01 dB,
    /// not 0.
    /// </summary>
    public static void AddPower(ref ProbePoint point, ref ProbePoint addend)
    {
      point.Input = Pow2Db(Db2Pow(point.Input) + Db2Pow(addend.Input));
      point.Output = Pow2Db(Db2Pow(point.Output) + Db2Pow(addend.Output));
    }

    public static void Subtract(ref ProbePoint point, ref ProbePoint subbtrahend)
    {
      point.Input -= subbtrahend.Input;
      point.Output -= subbtrahend.Output;
    }

    /// <summary>
    /// Scales both channels in place, so used through ForEach it applies one factor to a whole
    /// array.
    /// </summary>
    public static void Multiply(ref ProbePoint point, double k)
    {
      point.Input *= k;
      point.Output *= k;
    }

    public static void Divide(ref ProbePoint point, double k)
    {
      point.Input /= k;
      point.Output /= k;
    }

    /// <summary>
    /// Multiplies each channel by the matching channel of the other point, so Input is scaled by
    /// Input and Output by Output.
    /// </summary>
    public static void Multiply(ref ProbePoint point, ref ProbePoint multiplier)
    {
      point.Input *= multiplier.Input;
      point.Output *= multiplier.Output;
    }

    public static void Divide(ref ProbePoint point, ref ProbePoint divisor)
    {
      point.Input /= divisor.Input;
      point.Output /= divisor.Output;
    }

    /// <summary>
    /// The moving average window over the array of ProbePoint.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ProbePoint[] Smooth(ProbePoint[] points, int smoothIndex = 0)
    {
      if (points == null)
        return null;

      // Smoothing needs at least 12 bands per octave; coarser data returns null. With smoothIndex
      // 0 the window is derived from the resolution. For 24 bands and 241 points, round(48 * 241 /
      // 145) = 80, made odd gives 81, and the half-width is 40.
      var bandsPerOctave = BandsPerOctave(points);
      if (bandsPerOctave >= 12)
      {
        if (smoothIndex <= 0)
          smoothIndex = (int)Math.Round((double)(bandsPerOctave << 1) * points.Length / 145);
        smoothIndex |= 1;
        // The full odd window must fit in the array. Passing smoothIndex 1 gives half-width 0 and,
        // just below, null.
        if (points.Length < smoothIndex)
          return null;
        smoothIndex /= 2;
      }
      else
        return null;

      if (smoothIndex == 0)
        return null;

      var result = new ProbePoint[points.Length];
      // Despite the inline notes, the left edge is padded with copies of the first point rather
      // than zeros. The sum starts as first * (half + 1) plus points 1..half, so it covers indices
      // -half..half with the negative ones clamped to 0.
      var accumulator = new ProbePoint
      {
        Input = points[0].Input * (smoothIndex + 1), // the first point + the left zero padding
        Output = points[0].Output * (smoothIndex + 1), // the first point + the left zero padding
      };

      for (var i = 1; i <= smoothIndex; i++) // left zero padding by smooth factor
        Add(ref accumulator, ref points[i]);

      var dlimit = (smoothIndex << 1) + 1;
      var aindex = -smoothIndex;
      var bindex = smoothIndex + 1;
      // Sliding sum: each output is the current sum divided by 2 * half + 1. Then the leftmost
      // index is removed and the next right index added, with both indices clamped to the array
      // ends. For half-width 1 and points a, b, c the outputs are (2a + b)/3, (a + b + c)/3 and (b
      // + 2c)/3.
      for (var i = 0; i < points.Length; i++)
      {
        // The result point is built from the source frequency and the running sum, so only the
        // level values are averaged.
        result[i] = new ProbePoint(points[i].Frequency, ref accumulator);
        Divide(ref result[i], dlimit);

        Subtract(ref accumulator, ref points[aindex <= 0 ? 0 : aindex]);
        Add(ref accumulator, ref points[bindex >= points.Length ? points.Length - 1 : bindex]);

        aindex++;
        bindex++;
      }

      return result;
    }

    /// <summary>
    /// The moving average window over the array of GainPoint.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static GainPoint[] Smooth(GainPoint[] points, int smoothIndex = 0)
    {
      if (points == null)
        return null;

      // The same resolution check, window sizing and edge-clamped sliding sum as the ProbePoint
      // version, applied to Gain alone.
      var bandsPerOctave = BandsPerOctave(points);
      if (bandsPerOctave >= 12)
      {
        if (smoothIndex <= 0)
          smoothIndex = (int)Math.Round((double)(bandsPerOctave << 1) * points.Length / 145);
        smoothIndex |= 1;
        if (points.Length < smoothIndex)
          return null;
        smoothIndex /= 2;
      }
      else
        return null;
      
      if (smoothIndex == 0)
        return null;

      var result = new GainPoint[points.Length];
      var accumulator = new GainPoint
      {
        Gain = points[0].Gain * (smoothIndex + 1), // the first point + the left zero padding
      };

      // As in the ProbePoint version, the left edge is padded with copies of the first gain, not
      // zeros.
      for (var i = 1; i <= smoothIndex; i++) // left zero padding by smoothIndex factor
        accumulator.Gain += points[i].Gain;

      var dlimit = (smoothIndex << 1) + 1;
      var aindex = -smoothIndex;
      var bindex = smoothIndex + 1;
      for (var i = 0; i < points.Length; i++)
      {
        result[i] = new GainPoint(points[i].Frequency, ref accumulator);
        result[i].Gain /= dlimit;

        // Removes the oldest term and adds the newest one. The clamped indices repeat the first
        // and last gains past each end of the array.
        accumulator.Gain -= points[aindex <= 0 ? 0 : aindex].Gain;
        accumulator.Gain += points[bindex >= points.Length ? points.Length - 1 : bindex].Gain;

        aindex++;
        bindex++;
      }

      return result;
    }

    /// <summary>
    /// These wrappers only choose the value channel and forward the frequency bounds unchanged to
    /// the selector-based overloads.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double CalcMean(GainPoint[] points, int minFreq = 0, int maxFreq = 0)
    {
      return CalcMean(points, i => points[i].Gain, minFreq, maxFreq);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double CalcMean(ProbePoint[] points, ProbePoint.Type type = ProbePoint.Type.Input, int minFreq = 0, int maxFreq = 0)
    {
      return CalcMean(points, i => points[i].GetValue(type), minFreq, maxFreq);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static (double average, double rms) CalcStdDev(GainPoint[] points, int minFreq = 0, int maxFreq = 0)
    {
      return CalcStdDev(points, i => points[i].Gain, minFreq, maxFreq);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static (double average, double rms) CalcStdDev(ProbePoint[] points, ProbePoint.Type type = ProbePoint.Type.Input, int minFreq = 0, int maxFreq = 0)
    {
      return CalcStdDev(points, i => points[i].GetValue(type), minFreq, maxFreq);
    }

    #endregion
  }
}
