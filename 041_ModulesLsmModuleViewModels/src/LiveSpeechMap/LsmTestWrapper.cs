/*
 * Adapts one LsmTestViewModel to the ITest interface for either the LiveSpeechMap or the
 * HlLiveSpeechMap test. Most members forward straight to the view model. The wrapper itself keeps
 * only its test id, a localized name, a per-instance Guid and its own shown and activation flags.
 * Activate pushes this wrapper's mode, base test id and curve name onto the view model before
 * calling the view model's own Activate. Deactivate clears the flag and forwards.
 */
using System;
using System.Windows;
using Common.Interfaces;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels;
using Modules.LsmModule.ViewModels.LsmCompact;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.LsmModule.ViewModels.LiveSpeechMap
{
    internal class LsmTestWrapper : PropertyChangeHelper, ITest
    {
        private readonly LsmTestViewModel m_lsmTestViewModel;
        /// <summary>
        /// The id this wrapper was created with; m_baseTestId is what the view model receives,
        /// LiveSpeechMap for both accepted variants.
        /// </summary>
        private readonly TestId m_testId;
        private readonly string m_name;
        private readonly TestId m_baseTestId;
        /// <summary>
        /// A new value for every wrapper instance, so two wrappers for the same test id still
        /// report different Guids.
        /// </summary>
        private readonly Guid m_guid = Guid.NewGuid();
        private bool m_isShown;
        private bool m_isActive;

        internal LsmTestWrapper(LsmTestViewModel lsmTestViewModel, TestId testId)
        {
            // Only the two live speech map ids are accepted; any other id, REUR for example,
            // throws before any field is assigned.
            switch (testId)
            {
                case TestId.LiveSpeechMap:
                case TestId.HlLiveSpeechMap:
                    m_baseTestId = TestId.LiveSpeechMap;
                    break;
                default:
                    throw new ArgumentException("Invalid testId " + testId);
            }

            m_lsmTestViewModel = lsmTestViewModel;
            m_testId = testId;
            // The localized short name is computed once here, while Activate converts it again for
            // CurveName.
            m_name = EnumLocalizationConverter.Convert(m_testId, "short");
        }

        private IModuleController ModuleController => m_lsmTestViewModel.ModuleController;

        public Guid Guid => m_guid;

        public string Name => m_name;

        public TestId TestId => m_testId;

        public FrameworkElement View => m_lsmTestViewModel.View;

        public ISetup Setup => m_lsmTestViewModel.LsmSetupViewModel;

        public void OnSetup(bool setupShown)
        {
            m_lsmTestViewModel?.OnSetup(setupShown);
        }

        public bool IsShown
        {
            get => m_isShown;
            set
            {
                // Assigning the current value again neither touches Setup nor raises
                // PropertyChanged.
                if (value == m_isShown)
                    return;
                m_isShown = value;
                // Only showing is passed on to Setup: setting IsShown to false leaves
                // Setup.IsShown as it was.
                if (Setup != null && m_isShown)
                    Setup.IsShown = m_isShown;
                OnPropertyChanged("IsShown");
            }
        }

        /// <summary>
        /// Reports the view model's flag, not m_isActive, so the two can disagree.
        /// </summary>
        public bool IsActive => m_lsmTestViewModel.IsActive;

        public void Activate(bool loadDefault = true)
        {
            // Repeated Activate calls are ignored until Deactivate clears m_isActive.
            if (m_isActive)
                return;

            m_isActive = true;
            // For HlLiveSpeechMap, IsHlMode becomes true, while the view model's TestId is always
            // the base LiveSpeechMap.
            m_lsmTestViewModel.IsHlMode = m_testId == TestId.HlLiveSpeechMap;
            m_lsmTestViewModel.RequireReur = m_testId == TestId.REUR;
            m_lsmTestViewModel.TestId = m_baseTestId;
            m_lsmTestViewModel.CurveName = EnumLocalizationConverter.Convert(m_testId, "short");
            m_lsmTestViewModel.RemViewModel.FittingSidePanelViewModel.TestId = m_testId == TestId.REUR
                ? TestId.REUR
                : TestId.LiveSpeechMap;
            m_lsmTestViewModel.Activate(loadDefault);
        }

        public void Deactivate(bool resetTest = true)
        {
            // Runs even when the wrapper is not active, so every Deactivate call reaches the view
            // model.
            m_isActive = false;
            m_lsmTestViewModel.Deactivate(resetTest);
        }

        public bool CanClearData => m_lsmTestViewModel.CanClearData;

        public void ClearData()
        {
            m_lsmTestViewModel.ClearData();
        }

        public void OnDataUpdated()
        {
            m_lsmTestViewModel.OnDataUpdated();
        }

        public void UpdateDataSet(Common.Interfaces.Data.ISession session)
        {
            m_lsmTestViewModel.UpdateDataSet(session);
        }

        /// <summary>
        /// Built from the LSM module id and this wrapper's own id, so the HL variant gets
        /// a separate help key.
        /// </summary>
        public string HelpFile => $"{ModuleId.Lsm}.{m_testId}";

        public System.Collections.Generic.IList<IAction> Actions => m_lsmTestViewModel.Actions;

        public System.Collections.Generic.IList<IAction> ExtraActions => m_lsmTestViewModel.ExtraActions;

        public UIElement Tools => m_lsmTestViewModel.Tools;

        public UIElement ToolControls => m_lsmTestViewModel.ToolControls;

        public bool IsFeatureAllowed
        {
            get
            {
                // Each step is null-conditional, so missing hardware, a missing device or a
                // missing feature interface gives null.
                var featureControl = m_lsmTestViewModel.RemViewModel.Hardware?.Device?.GetInterface<IFeatureControl>();
                // Comparing with true turns null into allowed, so the test is blocked only when
                // IsDenied returns true.
                return featureControl?.IsDenied(m_testId) != true;
            }
        }

        public virtual bool CommandExecuter(Commands command)
        {
            return m_lsmTestViewModel.CommandExecuter(command);
        }

        public IKeyboardHandler KeyboardHandler => m_lsmTestViewModel.KeyboardHandler;
    }
}
