using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Interfaces.ModuleInterface
{
    /// <summary>One test of a module.</summary>
    public interface ITest : INotifyPropertyChanged
    {
        string Name { get; }

        TestId TestId { get; }

        FrameworkElement View { get; }

        ISetup Setup { get; }

        /// <summary>Called when setup is shown or hidden.</summary>
        void OnSetup(bool setupShown);

        bool IsShown { get; set; }

        bool IsActive { get; }

        void Activate(bool resetTest = true);

        void Deactivate(bool resetTest = true);

        bool CanClearData { get; }

        void ClearData();

        void OnDataUpdated();

        void UpdateDataSet(ISession session = null);

        /// <summary>The help topic of the test.</summary>
        string HelpFile { get; }

        IList<IAction> Actions { get; }

        IList<IAction> ExtraActions { get; }

        UIElement Tools { get; }

        UIElement ToolControls { get; }

        bool IsFeatureAllowed { get; }

        /// <summary>Runs a key command; false when the test does not handle it.</summary>
        bool CommandExecuter(Commands command);

        IKeyboardHandler KeyboardHandler { get; }
    }
}
