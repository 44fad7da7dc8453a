/*
 * Optional WPF color for curve data; it is nullable, so no color need be set.
 */
using System.Windows.Media;

namespace Common.Interfaces.Data
{
    public interface ICurveDataColor
    {
        Color? Color { get; set; }
    }
}
