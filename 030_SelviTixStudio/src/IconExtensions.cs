using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelviTix.Studio
{
    public static class IconExtensions
    {
        /// <summary>The icon as a WPF image; null for no icon.</summary>
        public static ImageSource IconToImageSource(this Icon icon) =>
            icon == null ? null : Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
    }
}
