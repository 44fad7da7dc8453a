using System;
using System.Windows;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Setup
{
    /// <summary>
    /// Each value is a single bit, so several flags can be combined on one setting and tested with
    /// bitwise checks.
    /// </summary>
    [Flags]
    public enum SettingFlags : int
    {
        DoNotExport = 1 << 0,
        General = 1 << 1,
        Module = 1 << 2,
        Hardware = 1 << 3,
    }
}
