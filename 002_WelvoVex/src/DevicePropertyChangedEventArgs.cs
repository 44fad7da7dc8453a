/*
 * Adds to PropertyChangedEventArgs the value given at construction, so handlers receive it along
 * with the property name.
 */
using System.ComponentModel;

namespace WelvoVex
{
    public class DevicePropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public object PropertyValue { get; private set; }

        public DevicePropertyChangedEventArgs(string propertyName, object propertyValue)
            : base(propertyName)
        {
            PropertyValue = propertyValue;
        }
    }
}
