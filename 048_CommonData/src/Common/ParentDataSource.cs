namespace Common.Data.Common
{
    using System.ComponentModel;

    using global::Common.Interfaces.Data;

    using Seldavex.MvvmTools.Helpers.Interfaces;
    using Seldavex.MvvmTools.Helpers.Implementations;

    /// <summary>
    /// Internal Parent Data source.  Used for binding properties in data objects as a parent for things like <see cref="EarSide"/>.
    /// </summary>
    /// <seealso cref="Seldavex.MvvmTools.Helpers.Implementations.PropertyChangeHelper" />
    /// <seealso cref="Common.Interfaces.Data.IChildData.IDataParentSource" />
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    public class ParentDataSource : PropertyChangeHelper, IChildData.IDataParentSource
    {
        private object m_dataParent;

        /// <summary>
        /// Gets or sets the parent for a child object.  This is used mainly to bind child data to.
        /// </summary>
        public object? DataParent
        {
            get { return m_dataParent; }
            set
            {
                if (value == m_dataParent) { return; }
                // The handler is taken off the old parent before the swap, so a replaced parent no
                // longer forwards its changes.
                if (m_dataParent is INotifyPropertyChanged ipc)
                {
                    ipc.PropertyChanged -= OnDataSetPropertyChanged;
                }

                SetProperty(value, ref m_dataParent);
                if (value is INotifyPropertyChanged v)
                {
                    v.PropertyChanged += OnDataSetPropertyChanged;
                }
            }
        }

        private void OnDataSetPropertyChanged(object? sender, PropertyChangedEventArgs args)
        {

            // Parent property changes are raised again as this object's own, unless the parent
            // says that property should be ignored.
            if (sender is not IIgnorableObservableData t || !t.IgnoreDataObservableProperty(args.PropertyName))
            {
                OnPropertyChanged(args.PropertyName);
            }
        }
    }
}
