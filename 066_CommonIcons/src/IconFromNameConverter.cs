using System.Windows;

namespace Common.Icons
{
    /// <summary>Makes the icon element of this assembly that has the given class name.</summary>
    public static class IconFromNameConverter
    {
        /// <summary>A new instance of the icon named <paramref name="name"/> (e.g. "Warning"); null for an unknown name</summary>
        public static UIElement GetIcon(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            var type = typeof(IconFromNameConverter).Assembly.GetType(typeof(IconFromNameConverter).Namespace + "." + name);
            return type != null && typeof(UIElement).IsAssignableFrom(type) ? (UIElement)System.Activator.CreateInstance(type) : null;
        }
    }
}
