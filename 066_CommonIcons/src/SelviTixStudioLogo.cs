using System.Windows.Controls;

// The logo art is missing: a blank placeholder element.
namespace Common.Icons
{
    public class SelviTixStudioLogo : UserControl { }
}
