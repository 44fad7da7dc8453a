using System.Windows.Controls;

// The icon art is missing: blank placeholder elements (REM module and its actions).
namespace Common.Icons
{
    public class RemIcon : UserControl { }

    public class OnTopIcon : UserControl { }

    public class TubeCalibrationIcon : UserControl { }

    public class ProbeGuideIcon : UserControl { }

    public class SpeakerIcon : UserControl { }

    public class TransducerIcon : UserControl { }

    public class OverlaysIcon : UserControl { }

    public class EarIcon : UserControl { }
}
