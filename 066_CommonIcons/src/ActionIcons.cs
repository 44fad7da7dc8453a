/*
 * Each class here is an empty UserControl in Common.Icons, so IconFromNameConverter.GetIcon can
 * build any of them from its plain class name, e.g. "SaveIcon".
 */
using System.Windows.Controls;

// The icon art is missing: each icon is a blank placeholder element.
namespace Common.Icons
{
    /// <summary>
    /// GetIcon looks icons up by class name, so renaming a class makes lookups by the old name
    /// return null.
    /// </summary>
    public class SaveIcon : UserControl { }

    public class TalkForwardIcon : UserControl { }

    public class SaveExitIcon : UserControl { }

    public class SaveToFileIcon : UserControl { }

    public class FolderOpenIcon : UserControl { }

    public class LoadFromFileIcon : UserControl { }

    public class NewIcon : UserControl { }

    public class PrintIcon : UserControl { }

    public class JournalIcon : UserControl { }

    public class GarbageCanIcon : UserControl { }

    public class ModuleIcon : UserControl { }

    public class CalibrationIcon : UserControl { }
}
