using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Base class that raises PropertyChanged for its properties.
    /// </summary>
    public class PropertyChangeHelper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Passes on another object's notice as it is, with that object as sender.</summary>
        protected void InvokePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(sender, args);
        }

        /// <summary>Raises PropertyChanged for each of the properties in turn.</summary>
        protected void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Like SetProperty, and then runs <paramref name="onChanged"/> when the value changed.
        /// </summary>
        protected bool SetProperty<T>(T value, ref T field, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(value, ref field, propertyName))
            {
                return false;
            }
            onChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged; returns false, raising nothing, when the
        /// value is unchanged.
        /// </summary>
        protected bool SetProperty<T>(T value, ref T field, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// For a value kept elsewhere: runs <paramref name="setter"/> and raises PropertyChanged
        /// when <paramref name="value"/> differs from <paramref name="current"/>.
        /// </summary>
        protected bool SetProperty<T>(T value, T current, Action setter, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(current, value))
            {
                return false;
            }
            setter();
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Like SetProperty, and moves <paramref name="handler"/> from the old value's
        /// PropertyChanged to the new one's.
        /// </summary>
        protected bool ReplaceProperty<T>(T value, ref T field, PropertyChangedEventHandler handler, [CallerMemberName] string propertyName = null)
            where T : INotifyPropertyChanged
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            if (field != null)
            {
                field.PropertyChanged -= handler;
            }
            field = value;
            if (field != null)
            {
                field.PropertyChanged += handler;
            }
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
