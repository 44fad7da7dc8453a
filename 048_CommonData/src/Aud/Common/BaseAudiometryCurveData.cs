/*
 * Base for one audiometry curve: an asynchronous observable collection of points, plus the curve's
 * ear, signal, audio mode, pulsed and aided flags, comment, transducer and free-form extra data.
 * Every setter returns without effect while IsReadOnly holds; otherwise it goes through
 * SetProperty, which raises change notification. A derived curve clones by building a new instance
 * and calling SetClone to copy these settings before it copies its points.
 */
using System;
using System.Windows.Threading;

using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Aud.Common
{
  [JsonObject]
  public class BaseAudiometryCurveData<T> : AsyncObservableDataCollection<T>, IBaseAudiometryCurveData, IChildData
    where T : class, IData
  {
    public BaseAudiometryCurveData()
    {
    }

    /// <summary>
    /// Derived curves pass their own Dispatcher here when cloning, so a clone uses the same
    /// dispatcher as the original.
    /// </summary>
    internal BaseAudiometryCurveData(Dispatcher dispatcher) : base(dispatcher)
    {

    }

    protected Earside m_earside = Earside.None;
    public Earside Earside
    {
      get => m_earside;
      set
      {
        if (IsReadOnly)
          return;
        SetProperty(value, ref m_earside);
      }
    }

    protected SignalType m_signal;

    public SignalType Signal
    {
      get => m_signal;
      set
      {
        if (IsReadOnly)
          return;
        SetProperty(value, ref m_signal);
      }
    }

    protected bool m_isPulsed;

    public bool IsPulsed
    {
      get => m_isPulsed;
      set
      {
        if (IsReadOnly)
          return;
        SetProperty(value, ref m_isPulsed);
      }
    }

    protected AudioMode m_audioMode = AudioMode.HL;
    public AudioMode AudioMode
    {
      get => m_audioMode;
      set
      {
        if (IsReadOnly)
          return;
        SetProperty(value, ref m_audioMode);
      }
    }

    protected string m_comment;
    public string Comment
    {
      get => m_comment;
      set
      {
        if (IsReadOnly)
          return;
        SetProperty(value, ref m_comment);
      }
    }

    protected bool m_isAided;
    public bool IsAided
    {
      get => m_isAided;
      set
      {
        if (IsReadOnly)
          return;
        SetProperty(value, ref m_isAided);
      }
    }

    private TransducerData m_transducerData;
    /// <summary>
    /// Derived from TransducerData rather than stored, it falls back to the enum default when no
    /// transducer is set and is left out of JSON.
    /// </summary>
    [JsonIgnore]
    public TransducerType TransducerType => TransducerData?.Type ?? default;
    
    public TransducerData TransducerData
    {
      get => m_transducerData;
      set
      {
        if(IsReadOnly) return;
        // SetProperty's result is checked so that TransducerType is re-notified only when the
        // transducer reference actually changes.
        if (SetProperty(value, ref m_transducerData))
          OnPropertyChanged(nameof(TransducerType));
      }
    }

    protected object m_extraData;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public object ExtraData
    {
      get => m_extraData;
      set
      {
        if (IsReadOnly)
          return;
        SetProperty(value, ref m_extraData);
      }
    }

    private IChildData.IDataParentSource m_parentDataSet;

    public IChildData.IDataParentSource GetDataParent()
    {
      // The parent source is created on the first request and the same instance is returned
      // afterwards.
      return m_parentDataSet ?? (m_parentDataSet = new ParentDataSource());
    }

    /// <summary>
    /// The copies go through the clone's public setters, so they take effect only while the clone
    /// is not read-only. TransducerData is shared by reference and the comment is copied through
    /// string Clone. ExtraData is written to the field directly and is cloned only when it
    /// implements ICloneable; otherwise the same object is shared.
    /// </summary>
    protected virtual void SetClone(BaseAudiometryCurveData<T> clone)
    {
      clone.TransducerData = m_transducerData;
      clone.Comment = (string)Comment?.Clone();
      clone.Earside = m_earside;
      clone.AudioMode = m_audioMode;
      clone.Signal = m_signal;
      clone.IsPulsed = m_isPulsed;
      clone.IsAided = m_isAided;
      clone.m_extraData = m_extraData is ICloneable cloneable ? cloneable.Clone() : m_extraData;
    }
  }
}
