using System.Collections.Generic;
using System.Windows.Threading;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Interfaces;

namespace Common.Interfaces.ModuleInterface
{
    /// <summary>What the host hands to a module: its services and its place in the program.</summary>
    public interface IModuleController
    {
        /// <summary>Opens the help at the given topic, e.g. "REM.ProbePairing".</summary>
        void ShowHelp(string topic);

        /// <summary>The sessions of the selected client that are being recorded now.</summary>
        IObservableCollection<ISession> Sessions { get; }

        IDatabase Database { get; }

        ISettingsManager SettingsManager { get; }

        IConfiguration Configuration { get; }

        IDialogHelper DialogHelper { get; }

        IKeyboardOverrider KeyboardOverrider { get; }

        /// <summary>The ear chosen in the program, shared by the modules.</summary>
        IEarsideController EarsideController { get; }

        ITelemetryControl TelemetryControl { get; }

        IHardwareManager HardwareManager { get; }

        Dispatcher Dispatcher { get; }

        /// <summary>True when called on the program's user interface thread.</summary>
        bool CheckAccess();

        /// <summary>The module on screen.</summary>
        IModule SelectedModule { get; set; }

        /// <summary>The modules the program offers.</summary>
        IEnumerable<IModule> ShownModules { get; }

        /// <summary>The module of <paramref name="moduleId"/> when it is available, else null.</summary>
        IModule GetModuleIfAvailable(ModuleId moduleId);

        /// <summary>The hardware chosen for <paramref name="moduleId"/>, null when there is none.</summary>
        IHardware GetHardware(ModuleId moduleId);

        /// <summary>The title shown above the module.</summary>
        string ModuleTitle { get; set; }

        bool IsShowingJournalEditor { get; set; }

        /// <summary>Saves the current sessions; false only when the user cancels or the save fails.</summary>
        bool SaveSessions(bool ask);

        void Print(bool direct);

        /// <summary>Leaves the module for the screen before it.</summary>
        void Back();

        /// <summary>Ends the program after saving; false when the user cancels (the program stays open).</summary>
        bool CloseApplication();

        /// <summary>Brings the program's window up; false when it can't be shown.</summary>
        bool ShowUI();
    }
}
