using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Enums;
using Conditional = System.Diagnostics.ConditionalAttribute;
using Seldavex.MvvmTools.Converters;
using System.Windows.Threading;

using Common.Data.Aud.Common;
using Newtonsoft.Json;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Common.Data.Aud.Audiometry;

/// <summary>
///  Audiometry data curve
/// </summary>
[JsonObject]
public class AudiometryCurveData : BaseMaskedAudiometryCurveData<AudiometryDataPoint>, IToneAudiometryCurveData, IComparable<AudiometryCurveData>
{
	/// <summary>
	/// Compared by CompareTo before the transducer type, so it is the main sort key.
	/// </summary>
	private ThresholdType             m_thresholdType;

	/// <summary>
	///  Threshold Type
	/// </summary>
	public ThresholdType ThresholdType
	{
		get => m_thresholdType;
		set
		{
			// A read-only curve ignores writes without reporting them.
			if (IsReadOnly)
				return;

			SetProperty(value, ref m_thresholdType);
		}
	}

	/// <summary>
	///  Display name pretty name
	/// </summary>
	[JsonIgnore]
	public string TransducerName => TransducerData?.Transducer == null ? TransducerType.Undefined.Convert() : TransducerData.Transducer.LongLocalName;

	/// <summary>
	///  Display name Short Name
	/// </summary>
	[JsonIgnore]
	public string TransducerShortName => TransducerData?.Transducer == null ? TransducerType.Undefined.Convert("short") : TransducerData.Transducer.LocalName;

	private bool m_isMasked;

	[JsonIgnore]
	public override bool HaveMasked
	{
		get => m_isMasked;
		protected set => SetProperty(value, ref m_isMasked);
	}

	private bool m_isAllMasked;

	[JsonIgnore]
	public bool IsAllMasked
	{
		get => m_isAllMasked;
		private set => SetProperty(value, ref m_isAllMasked);
	}
	private bool m_haveUnmasked;

	[JsonIgnore]
	public bool HaveUnmasked
	{
		get => m_haveUnmasked;
		private set => SetProperty(value, ref m_haveUnmasked);
	}
	/// <summary>
	/// An empty curve gives HaveMasked false, IsAllMasked true and HaveUnmasked false, since Any on
	/// no items is false.
	/// </summary>
	private void UpdateIsMasked()
	{
		HaveMasked = this.Any(p => p.IsMasked);
		IsAllMasked = !this.Any(p => !p.IsMasked);
		// A masked point that also keeps an unmasked level still counts.
		HaveUnmasked = this.Any(p => !p.IsMasked || p.HaveUnmasked); // any item has unmasked
	}

	/// <summary>
	///  Constructor
	/// </summary>
	public AudiometryCurveData()
	{}

	/// <summary>
	///  Creator - see AudiometryDataSet.CreateCurve
	/// </summary>
	internal AudiometryCurveData(Dispatcher dispatcher) : base(dispatcher)
	{}

	/// <inheritdoc />
	protected override void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
	{
		// if anything was added or removed, must update flags
		UpdateIsMasked();
	}
	/// <inheritdoc />
	protected override void OnItemPropertyChanged(AudiometryDataPoint point, PropertyChangedEventArgs args)
	{
		switch (args.PropertyName)
		{
			// Masking changes on a point alter the curve-level flags, and then the curve is marked
			// modified below.
			case nameof(AudiometryDataPoint.IsMasked) or nameof(AudiometryDataPoint.HaveUnmasked):
				// some points have unmasked. must update flags
				UpdateIsMasked();
				break;
			// Bookkeeping properties return early so they never set IsModified again.
			case nameof(IsModified):
			case nameof(AudiometryDataPoint.HasNewData):
				// these updates may not need an update
				return;
		}

		// if a point changes, the set is modified
		IsModified = true;
	}

	/// <summary>
	///  Adds a point in frequency order
	/// </summary>
	/// <param name="point"></param>
	public void Add(AudiometryDataPoint point)
	{
		// Keeps points sorted by frequency. At equal frequency the new point goes before the first
		// unmasked one, so masked points come first, e.g. adding a masked 1000 before an unmasked
		// 1000.
		var next = this.FirstOrDefault(n => n.Frequency > point.Frequency || n.Frequency == point.Frequency && !n.IsMasked);
		// If no later point is found, the new point goes at the end.
		if (next == null)
			base.Add(point);
		else
		{
			var index = IndexOf(next);
			Insert(index, point);
		}

		UpdateIsMasked();
	}

	/// <summary>
	///  Removes a point
	/// </summary>
	/// <param name="point"></param>
	/// <returns></returns>
	public bool Remove(AudiometryDataPoint point)
	{
		if (base.Remove(point))
		{
			UpdateIsMasked();
			return true;
		}

		return false;
	}

	/// <summary>
	///  Removes a point and compensates for masking
	/// </summary>
	/// <param name="frequency"></param>
	/// <param name="level"></param>
	/// <param name="ignoreMasking"></param>
	/// <returns></returns>
	public bool Remove(int frequency, int level, bool ignoreMasking = false)
	{
		// Only the first point at this frequency is looked at; later duplicates are not checked.
		var point = this.FirstOrDefault(n => n.Frequency == frequency);
		if (point == null)
			return false;

		if (point.IsMasked && !ignoreMasking) // if ignoreMasking is true, never modify point, always actually remove it
		{
			// Removing the masked level promotes the stored unmasked level to the main level, if
			// there is one.
			if (level == point.Level)
			{
				// first test to see if we have an unmasked threshold.  if so, it takes precedence
				if (!point.UnmaskedLevel.HasValue)
					return Remove(point); // no unmasked, just remove the masking 

				// replace masked threshold with unmasked threshold and clear unmasked/masking
				// we should have all status ok because on removal, the status of the next point should be cleared
				point.Level = (int)point.UnmaskedLevel.Value;
				point.Status = point.UnmaskedStatus ?? point.Status;
				point.UnmaskedStatus = null;
				point.UnmaskedLevel = null;
				point.MaskingLevel = null;
			}
			else if (level == point.UnmaskedLevel)
				// we are trying to remove the unmasked value - but better keep the masked level
				point.UnmaskedLevel = null;
			else
				// point not found
				return false;
		}
		else // remove unmasked point, which means remove entire point
			return Remove(point);

		// This is reached only when the point was changed in place, since full removals return
		// earlier.
		UpdateIsMasked();
		return true;
	}

	/// <summary>
	///  Clears the collection
	/// </summary>
	public new void Clear()
	{
		// base.Clear does not update the masking flags, so they are updated here.
		base.Clear();
		UpdateIsMasked();
	}

	/// <summary>
	///  Finds the level for any frequency
	/// </summary>
	/// <param name="frequency"></param>
	/// <param name="includeInvalid"></param>
	/// <param name="extrapolate"></param>
	/// <returns></returns>
	public double? FindLevel(int frequency, bool includeInvalid = false, bool extrapolate = false)
	{
		// Points whose status is not like-valid are left out of interpolation unless
		// includeInvalid is set. If all are valid, the full list is used without copying.
		if (!includeInvalid)
			if (this.Any(p => !p.Status.IsLikeValid()))
			{
				var validPoints = this.Where(p => p.Status.IsLikeValid()).ToList();
				return Calc.FindPoint(validPoints.Count, frequency, i => validPoints[i].Frequency, i => validPoints[i].Level, extrapolate: extrapolate);
			}

		return Calc.FindPoint(Count, frequency, i => this[i].Frequency, i => this[i].Level, extrapolate: extrapolate);
	}

	/// <summary>
	///  Compares the curve to this
	/// </summary>
	/// <param name="cd"></param>
	/// <returns>Cross: AIR, Aided</returns>
	public int CompareTo(AudiometryCurveData cd)
	{
		// Curves are ordered by threshold type, then transducer type. When both are equal, an
		// aided curve sorts after the other one and an unaided one before it, so two such curves
		// never compare as 0 unless they are the same object.
		if (this == cd)
			return 0;
		if (cd == null)
			return -1;
		if (ThresholdType < cd.ThresholdType)
			return -1;

		if (ThresholdType > cd.ThresholdType)
			return 1;

		if (TransducerData?.Type < cd.TransducerData?.Type)
			return -1;

		if (TransducerData?.Type > cd.TransducerData?.Type)
			return 1;

		if (IsAided)
			return 1;

		return -1;
	}

	/// <inheritdoc />
	public override object Clone()
	{
		var result = new AudiometryCurveData(Dispatcher);
		SetClone(result);
		result.ThresholdType = m_thresholdType;
		var points = this.ToList();
		if (points.Count > 0)
		{
			// Notifications are held back while points are copied, so one clone does not raise a
			// change per point.
			result.SuppressNotifications(true, true);
			foreach (var point in points)
				result.Add((AudiometryDataPoint)point.Clone());
			result.SuppressNotifications(false, false);
		}

		return result;
	}
}
