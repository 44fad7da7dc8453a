/*
 * Bit flags that mark which categories and storage options a setting belongs to; several can be
 * combined with bitwise OR.
 */
using System;
using System.Windows;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Setup
{
    /// <summary>
    /// Each member is a distinct power of two, so combinations never overlap: General | Hardware
    /// gives 2 | 8 = 10.
    /// </summary>
    [Flags]
    public enum SettingFlags : int
    {
        None = 0,
        DoNotExport = 1 << 0,
        General = 1 << 1,
        Module = 1 << 2,
        Hardware = 1 << 3,
        LocalConfig = 1 << 4,
        AppUserFile = 1 << 5,
        EncryptedFile = 1 << 6,
        SaveToPerson = 1 << 7,
        Subject = 1 << 8,
        Ui = 1 << 9,
        Protocol = 1 << 10,
    }
}
