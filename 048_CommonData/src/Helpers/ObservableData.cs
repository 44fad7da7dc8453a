#region Using

using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

#endregion

namespace Common.Data.Helpers
{
  /// <summary>
  /// Object that notifies when a property has or would change value
  /// It also manages the HasData flag, changing after the first PropertyChanged event 
  /// </summary>
  public class ObservableData: PropertyChangeHelper, IIgnorableObservableData, ICloneable
  {
    protected bool m_hasNewData;
    protected bool m_isModified;
    protected bool m_isReadOnly;
    /// <summary>
    /// Starts as true, so new objects count as having data until a subclass says otherwise.
    /// </summary>
    protected bool m_hasData = true;

    [JsonIgnore]
    public virtual bool IsReadOnly
    {
      get => m_isReadOnly;
      set => SetProperty(value, ref m_isReadOnly);
    }

    /// <summary>
    /// Is any test data available
    /// </summary>
    [JsonIgnore]
    [XmlIgnore]
    public virtual bool HasData
    {
      get => m_hasData;
      protected set => SetProperty(value, ref m_hasData);
    }

    /// <summary>
    /// Has any of the properties changed since the last save operation
    /// </summary>
    [JsonIgnore]
    public virtual bool HasNewData
    {
      get => m_hasNewData;
      set => SetProperty(value, ref m_hasNewData);
    }

    /// <summary>
    /// Property related to saving, true if there has been any changes to the object,
    /// its value or the value of a sub-property.
    /// </summary>
    [JsonIgnore]
    public virtual bool IsModified
    {
      get => m_isModified;
      set => SetProperty(value, ref m_isModified);
    }

    public virtual bool IgnoreDataObservableProperty(string propertyName)
    {
      // The flags themselves are left out, so setting IsModified cannot mark the object as changed
      // again.
      if (propertyName == nameof(IsModified) || 
        propertyName == nameof(HasNewData) ||
        propertyName == nameof(HasData) ||
        propertyName == nameof(IsReadOnly))
      {
        return true;
      }
      return false;
    }

    public virtual bool IgnoreUiObservableProperty(string propertyName)
    {
      if (propertyName == nameof(IsModified) ||
        propertyName == nameof(HasNewData) ||
        propertyName == nameof(HasData) ||
        propertyName == nameof(IsReadOnly))
      {
        return true;
      }
      return false;
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      if (!IgnoreDataObservableProperty(propertyName))
      {
        // Every real property change marks the object as modified and unsaved. The flags are set
        // before listeners get the change.
        HasNewData = true;
        IsModified = true;
      }
      base.OnPropertyChanged(propertyName);
    }

    public virtual object Clone()
    {
      // The copy's flags are set again after cloning, because cloning may set properties and raise
      // the flags.
      var cloneHelper = (ObservableData)CloneHelper.CloneObject(this);
      cloneHelper.IsModified = IsModified;
      cloneHelper.HasNewData = HasNewData;
      return cloneHelper;
    }
  }
}
