using System.Windows;
using System.Windows.Controls;
using Common.Print.Data.Enums;

namespace Common.Print.Data
{
    public static class PaperSizeManager
    {
        /// <summary>The paper's size in 1/96 inch, turned for landscape (Horizontal)</summary>
        public static Size Size(PageSizeTypes pageType, Orientation orientation)
        {
            return pageType.Size(orientation == Orientation.Vertical);
        }
    }
}
