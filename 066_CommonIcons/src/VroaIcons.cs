using System.Windows.Controls;

// The icon art is missing: each icon is a blank placeholder element.
namespace Common.Icons
{
    public class VroaIcon : UserControl { }

    public class VoVideoIcon : UserControl { }

    public class LogIcon : UserControl { }

    public class EditIconLight : UserControl { }

    public class GlobalSettingsIcon : UserControl { }

    public class Eye : UserControl { }

    public class ComputerIcon : UserControl { }
}
