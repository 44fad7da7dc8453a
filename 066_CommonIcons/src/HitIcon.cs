using System.Windows.Controls;

// The icon art is missing: a blank placeholder element.
namespace Common.Icons
{
    public class HitIcon : UserControl { }
}
