using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    /// <summary>A stored window place: bounds and whether the window was maximized.</summary>
    public interface IWindowsPosition
    {
        Rect Position { get; set; }

        bool IsMaximized { get; set; }
    }
}
