// Stand-in for WPF's PresentationCore under Mono, for the unit tests only: Mono has no WPF, so a type
// whose members name UIElement (such as IConfiguration's TitleBarIcon and LogoIcon) cannot load
// there. Only UIElement is declared, empty; no WPF element is ever made from it.
namespace System.Windows
{
    public class UIElement
    {
    }
}
