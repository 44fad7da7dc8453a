using System.Windows.Controls;

// The icon art is missing: blank placeholder elements (HIT module, its actions and setup tabs).
namespace Common.Icons
{
    public class HitIcon : UserControl { }

    public class CouplerIcon : UserControl { }

    public class CheckedIcon : UserControl { }

    public class TableIcon : UserControl { }

    public class SignalIcon : UserControl { }

    public class HearingAid2 : UserControl { }
}
