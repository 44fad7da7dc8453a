using System.Windows;
using System.Windows.Threading;
using Common.Interfaces;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Remote.Hardware;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Plotter.Commands;
using Common.Interfaces.Plotter.PlotObjects;
using Common.Interfaces.Plotter.Settings;
using Common.Interfaces.Setup;
using Common.Interfaces.Settings;
using Common.Interfaces.UiElements;
using Core.Events.Hardware;
using Core.Events.Hardware.RealEarSystem.Fitting;
using Core.Events.Modality;
using Microsoft.Practices.Unity;
using GalviDex.Plotter.Controls;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels.Curves;
using Modules.LsmModule.ViewModels.GridViewElement;
using Modules.LsmModule.ViewModels.Keyboard;
using Modules.LsmModule.ViewModels.LiveSpeechMap.LsmLayouts;
using Modules.LsmModule.ViewModels.Options;
using Modules.LsmModule.ViewModels.ResultsControl;
using Modules.LsmModule.Views;
using Modules.RemModule;
using Modules.RemModule.Plotter;
using Modules.RemModule.ViewModels.FittingSidePanel;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.ViewModels.RemCommon.Results;
using Modules.RemModule.ViewModels.RemHintBar;
using static Common.Interfaces.Enums.Commands;
using static Common.Interfaces.Enums.KeyboardContext;
using Common.Interfaces.Devices;
using Common.Interfaces.UiElements.RecordOptions;
using Modules.BaseModule.ViewModels;

namespace Modules.LsmModule.ViewModels.LsmCompact
{
    /// <summary>
    /// Display states of the compact live speech view.
    /// </summary>
    internal enum LsmCompactState
    {
        /// <summary>
        /// Default value of the enum, kept for a view that has no state selected yet.
        /// </summary>
        Undefined,
        Aud,
        Peaks,
        Ltas
    };
}
