using System.Windows.Controls;

// The icon art is missing: each icon is a blank placeholder element.
namespace Common.Icons
{
    public class SaveIcon : UserControl { }
}
