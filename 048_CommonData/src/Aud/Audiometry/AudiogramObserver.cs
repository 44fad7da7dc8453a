/*
 * Watches an audiometry curve and raises AudiogramChangedEvent whenever the curve is swapped, its
 * collection changes, or one of its points reports a property change that the point does not mark
 * as ignorable. The CurveData setter moves the collection subscription and the per-point
 * subscriptions from the old curve to the new one. Collection events then keep the point
 * subscriptions in step with added, removed or replaced points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Common.Data.Aud.Common;
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Aud.Audiometry;

public class AudiogramObserver : PropertyChangeHelper
{
	private IBaseAudiometryCurveData  m_curveData;

	/// <summary>
	///  Constructor
	/// </summary>
	/// <param name="curveData"></param>
	/// <param name="handler"></param>
	public AudiogramObserver(IBaseAudiometryCurveData curveData, Action<AudiogramObserver> handler = null)
	{
		CurveData = curveData;
		AudiogramChangedEvent = handler;
	}

	public event Action<AudiogramObserver> AudiogramChangedEvent;

	/// <summary>
	///  Fires when something in the audiogram changes
	/// </summary>
	protected virtual void OnChanged()
	{
		AudiogramChangedEvent?.Invoke(this);
	}

	public IBaseAudiometryCurveData CurveData
	{
		get => m_curveData;
		set
		{
			if (m_curveData == value)
				return;
			if (m_curveData != null)
			{
				// remove handlers from current object
				if (m_curveData is INotifyCollectionChanged nc)
					nc.CollectionChanged -= OnCurveDataCollectionChanged;
				if (m_curveData is IEnumerable coll)
					foreach (var point in coll)
						SubscribePoint(point, false);
			}

			m_curveData = value;
			if (m_curveData != null)
			{
				// add handler to new object
				if (m_curveData is INotifyCollectionChanged notifyCollection)
					notifyCollection.CollectionChanged += OnCurveDataCollectionChanged;
				if (m_curveData is IEnumerable coll)
					foreach (var point in coll)
						SubscribePoint(point, true);
			}

			OnChanged();
		}
	}

	private void OnAudiometryDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
	{
		// A point implementing IIgnorableObservableData can suppress notification for chosen
		// property names; any other sender always triggers OnChanged.
		if (sender is not IIgnorableObservableData iop || !iop.IgnoreDataObservableProperty(args.PropertyName))
			OnChanged();
	}

	private void SubscribePoint(object point, bool subscribe)
	{
		if (point is INotifyPropertyChanged property)
		{
			if (!subscribe)
				property.PropertyChanged -= OnAudiometryDataPointPropertyChanged;
			else
			{
				// Removing before adding means a point that is subscribed again, for example on
				// Reset, ends up with one handler rather than two, so each change fires OnChanged
				// once.
				property.PropertyChanged -= OnAudiometryDataPointPropertyChanged;
				property.PropertyChanged += OnAudiometryDataPointPropertyChanged;
			}
		}
	}

	private void OnCurveDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
	{
		switch (args.Action)
		{
			case NotifyCollectionChangedAction.Add:
				foreach (var point in args.NewItems!)
					SubscribePoint(point, true);
				break;
			case NotifyCollectionChangedAction.Remove:
				if (args.OldItems != null)
					foreach (var point in args.OldItems)
						SubscribePoint(point, false);
				break;
			case NotifyCollectionChangedAction.Replace:
				if (args.OldItems != null)
					foreach (var point in args.OldItems)
						SubscribePoint(point, false);
				if (args.NewItems != null)
					foreach (var point in args.NewItems)
						SubscribePoint(point, true);
				break;
			case NotifyCollectionChangedAction.Reset:
				// Reset carries no item lists, so every current point is walked and subscribed;
				// the remove-then-add keeps this from doubling handlers.
				if (m_curveData is IEnumerable all)
					foreach (var point in all)
						SubscribePoint(point, true);
				break;
			// A move keeps the same points, so no subscription changes are needed before
			// OnChanged.
			case NotifyCollectionChangedAction.Move:
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
		OnChanged();
	}

}
