/*
 * Declares the states a compact LSM view can take: Undefined plus Aud, Peaks and Ltas.
 */
using System.Windows;
using System.Windows.Threading;
using Common.Interfaces;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule;
using Modules.LsmModule.Views;
using Modules.RemModule;
using Modules.RemModule.ViewModels.RemCommon;
using static Common.Interfaces.Enums.Commands;
using Modules.BaseModule.ViewModels;

namespace Modules.LsmModule.ViewModels.LsmCompact
{
    internal enum LsmCompactState
    {
        /// <summary>
        /// As the first member, Undefined has the value 0, so it is what an unassigned field of
        /// this enum holds.
        /// </summary>
        Undefined,
        Aud,
        Peaks,
        Ltas
    };
}
