/*
 * Serves as the base view model for one test screen: it holds the test's name, help file, action
 * lists, side panels and a keyboard handler built from the per-test key map in the suite settings.
 * Activate and Deactivate switch IsActive and attach or detach the listener for Earside changes on
 * the module controller's earside controller. Activate also calls CreateSidePanels and sends a
 * telemetry start event, and Deactivate sends the matching end event. Derived tests plug in
 * through virtual hooks such as CommandExecuter, GenerateSetup, CreateSidePanels, OnEarsideChanged
 * and TelemetryMetrics. The setup panel is created lazily on first read of Setup.
 */
using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Modules.BaseModule.ViewModels {
    public class BaseTestViewModel : BaseViewModel, ITest {
        protected readonly IModuleController m_moduleController;

        protected bool m_isActive;
        protected string m_name;
        protected IKeyboardHandler m_keyboardHandler;
        protected string m_helpFile;
        protected IList<IAction> m_actions = new List<IAction>();
        protected IList<IAction> m_extraActions = new List<IAction>();
        protected TestId m_testId;
        private ISetup m_setup;
        private bool m_isShown = true;
        protected ISidePanel m_activeSidePanel;
        protected readonly IList<ISidePanel> m_sidePanels = new System.Collections.ObjectModel.ObservableCollection<ISidePanel>();

        public BaseTestViewModel(IModuleController moduleController, TestId testId, string name = null, string helpfile = null) {
            m_testId = testId;
            m_helpFile = helpfile;
            // Without an explicit name, the short converted form of the test id is used.
            m_name = name ?? testId.Convert("short");

            m_moduleController = moduleController;
            KeyMap keyMap = null;
            // keyMap stays null when KeyMapSettings is not resolved, has no TestKeyMaps, or has no
            // entry for this test, and the handler is then built with a null map.
            SuiteProps.Resolve<KeyMapSettings>()?.TestKeyMaps?.TryGetValue(testId, out keyMap);
            // The handler calls back into a CommandExecuter overload, so commands reach whatever
            // override the derived test supplies.
            m_keyboardHandler = new BaseKeyboardHandler(keyMap, CommandExecuter);
        }

        /// <summary>
        /// By default no command is handled; false tells the caller that nothing consumed it.
        /// </summary>
        public virtual bool CommandExecuter(Commands command) => false;

        /// <summary>
        /// Auto-repeated presses are refused by default: with repeat true this returns false
        /// without calling the single-argument overload, and with repeat false it forwards the
        /// command.
        /// </summary>
        public virtual bool CommandExecuter(Commands command, bool repeat) => !repeat && CommandExecuter(command);

        public virtual void Activate(bool resetTest = true) {
            // A second Activate while already active returns here, so side panels are not created
            // again and no second telemetry start is sent.
            if(IsActive) return;

            IsActive = true;

            // Removing before adding keeps a single subscription even if the handler is somehow
            // still attached.
            EarsideController.PropertyChanged -= OnEarsideControllerPropertyChanged;
            EarsideController.PropertyChanged += OnEarsideControllerPropertyChanged;

            CreateSidePanels();
            SendTelemetry(true);
        }

        public virtual void Deactivate(bool resetTest = true) {
            if(!IsActive) return;

            IsActive = false;

            // Once inactive, the test no longer relays Earside changes or runs OnEarsideChanged.
            EarsideController.PropertyChanged -= OnEarsideControllerPropertyChanged;

            SendTelemetry(false);
        }

        protected virtual void SendTelemetry(bool onActivate) {
            // Telemetry is skipped when there is no telemetry control or no selected module.
            if(TelemetryControl == null || ModuleController?.SelectedModule == null) return;

            if(onActivate) {
                var eventMap = new Dictionary<string, object> {
                    { "Module", ModuleController.SelectedModule.ModuleId }
                };
                // Hardware id and serial are added only when hardware for the module is found and
                // its device is not simulated.
                var hw = ModuleController.GetHardware(ModuleController.SelectedModule.ModuleId.HardwareNeeded());

                if(hw?.Device is { IsSimulated: false }) {
                    eventMap["Hardware"] = hw.Id;
                    eventMap["Serial"] = hw.Device.Serial;
                }
                TelemetryControl.EventStart("TestRun", m_testId.ToString(), eventMap);
            } else TelemetryControl.EventEnd("TestRun", m_testId.ToString(), TelemetryMetrics, TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Null unless a derived test overrides it.
        /// </summary>
        protected virtual IList<(string key, object value)> TelemetryMetrics { get; }

        public virtual bool CanClearData => true;

        public virtual void ClearData() { }

        public virtual void OnDataUpdated() { }

        public virtual void UpdateDataSet(ISession session = null) { }

        #region Properties

        public virtual string Name => m_name;

        public virtual TestId TestId {
            get => m_testId;
            set => SetProperty(value, ref m_testId);
        }
        public ISetup Setup {
            // When GenerateSetup returns null nothing is cached, so every read of Setup calls it
            // again; a new setup takes on the current IsShown value.
            get {
                if(m_setup == null) {
                    m_setup = GenerateSetup();
                    if(m_setup != null) m_setup.IsShown = m_isShown;
                }
                return m_setup;
            }
        }

        /// <summary>
        /// Call when setup shown or hidden
        /// </summary>
        /// <param name="setupShown">setup shown</param>
        public virtual void OnSetup(bool setupShown) { }


        public bool IsShown {
            get => m_isShown;
            set {
                if(value == m_isShown) return;
                m_isShown = value;
                // Only a change to shown is copied onto the setup, and reading Setup here may
                // create it; hiding leaves Setup.IsShown unchanged.
                if(m_isShown && Setup != null) Setup.IsShown = m_isShown;
                OnPropertyChanged(nameof(IsShown));
            }
        }

        public bool IsActive {
            get => m_isActive;
            set => SetProperty(value, ref m_isActive);
        }

        public IModuleController ModuleController => m_moduleController;
        public ITelemetryControl TelemetryControl => m_moduleController?.TelemetryControl;
        public global::Common.Interfaces.Configuration.IConfiguration Configuration => m_moduleController.Configuration;

        public IKeyboardHandler KeyboardHandler => m_keyboardHandler;

        /// <summary>
        /// Without an explicit help file the name is built as "&lt;ModuleId&gt;.&lt;TestId&gt;",
        /// which requires a selected module.
        /// </summary>
        public virtual string HelpFile => m_helpFile ?? $"{m_moduleController.SelectedModule.ModuleId}.{TestId}";

        public IList<IAction> Actions => m_actions;

        public IList<IAction> ExtraActions => m_extraActions;

        public UIElement Tools { get; protected set; }

        public UIElement ToolControls { get; protected set; }

        public virtual bool IsFeatureAllowed => true;
        
        public virtual global::Common.Interfaces.Enums.Earside Earside {
            // The earside controller must also implement IBaseEarsideController, or the cast
            // throws.
            get => ((IBaseEarsideController)EarsideController).Earside;
            set => ((IBaseEarsideController)EarsideController).Earside = value;
        }

        public virtual IEarsideController EarsideController => m_moduleController.EarsideController;

        protected virtual void OnEarsideChanged() { }

        /// <summary>
        /// Only changes to the Earside property are relayed: this object raises its own Earside
        /// notification and then runs the OnEarsideChanged hook.
        /// </summary>
        private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs args) {
            if(args.PropertyName == nameof(Earside)) {
                OnPropertyChanged(nameof(Earside));
                OnEarsideChanged();
            }
        }

        /// <summary>
        /// Call to create any side panels needed by the module
        /// </summary>
        protected virtual void CreateSidePanels() { }

        public virtual IList<ISidePanel> SidePanels => m_sidePanels;

        public virtual ISidePanel ActiveSidePanel {
            get => m_activeSidePanel;
            // Switching panels clears IsActive on the old one and sets it on the new one. The
            // module's keyboard overrider is disabled only while the new panel needs keyboard
            // input, so setting null enables it again.
            set {
                if(value == m_activeSidePanel) return;

                if(m_activeSidePanel != null) m_activeSidePanel.IsActive = false;

                m_activeSidePanel = value;

                if(m_activeSidePanel != null) m_activeSidePanel.IsActive = true;

                m_moduleController.KeyboardOverrider.Disable = m_activeSidePanel?.NeedsKeyboardInput == true;

                OnPropertyChanged(nameof(ActiveSidePanel));
            }
        }

        #endregion

        /// <summary>
        /// Null means the test has no setup panel.
        /// </summary>
        protected virtual ISetup GenerateSetup() => null;
    }
}
