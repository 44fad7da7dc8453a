/*
 * Each class here is an empty UserControl in Common.Icons, so IconFromNameConverter.GetIcon can
 * build any of them by class name, e.g. "SignalPinkIcon".
 */
using System.Windows.Controls;

// The icon art is missing: each icon is a blank placeholder element.
namespace Common.Icons
{
    /// <summary>
    /// The class name is the lookup key for GetIcon, so renaming a class breaks lookups by the old
    /// name.
    /// </summary>
    public class CdIcon : UserControl { }

    public class SignalMicIcon : UserControl { }

    public class SignalWaveIcon : UserControl { }

    public class SignalWhiteIcon : UserControl { }

    public class SignalPinkIcon : UserControl { }

    public class SignalBryneIcon : UserControl { }

    public class SignalAnsiIcon : UserControl { }

    public class SignalChirpIcon : UserControl { }

    public class SignalIcraIcon : UserControl { }

    public class SignalIstsIcon : UserControl { }

    public class SignalToneSweepIcon : UserControl { }
}
