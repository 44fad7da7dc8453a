using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Hit;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule.ViewModels;
using Modules.HitModule.ViewModels.Common;
using Seldavex.MvvmTools.Collections;

namespace Modules.HitModule.ViewModels.Tests
{
    /// <summary>
    /// A test of the HIT module that holds HIT tests of its own and shows the selected one: the
    /// signals they play, their side panels, and the keys and data updates handed on to them.
    /// </summary>
    public abstract class BaseHitTestWrapperViewModel : BaseTestViewModel
    {
        protected readonly HitModuleViewModel m_hitModuleViewModel;
        protected readonly HitSettings m_hitSettings;
        protected readonly IList<ITest> m_tests = new ObservableCollection<ITest>();
        private ITest m_selectedTest;
        private HitSignalsViewModel m_hitSignalsViewModel;

        protected BaseHitTestWrapperViewModel(TestId testId, HitModuleViewModel hitModuleViewModel)
            : base(hitModuleViewModel.ModuleController, testId)
        {
            m_hitModuleViewModel = hitModuleViewModel;
            m_hitSettings = hitModuleViewModel.HitSettings;
        }

        /// <summary>The module's own ear, which its screen shows and Ctrl+X switches.</summary>
        public override IEarsideController EarsideController => m_hitModuleViewModel.EarsideController;

        public IList<ITest> Tests => m_tests;

        public virtual ITest SelectedTest
        {
            get => m_selectedTest;
            set => SetProperty(value, ref m_selectedTest);
        }

        /// <summary>The signals of this wrapper's tests, set on the core's test signal while active.</summary>
        public HitSignalsViewModel HitSignalsViewModel => m_hitSignalsViewModel ??= CreateSignalsViewModel();

        protected abstract HitSignalsViewModel CreateSignalsViewModel();

        public bool IsRunning => m_tests.OfType<FrequencyTestViewModel>().Any(t => t.IsRunning);

        public override void Activate(bool resetTest = true)
        {
            if (IsActive) return;
            HitSignalsViewModel.TestSignal = m_hitModuleViewModel.RemHitCore?.TestSignal;
            HitSignalsViewModel.IsActive = true;
            base.Activate(resetTest);
        }

        public override void Deactivate(bool resetTest = true)
        {
            if (!IsActive) return;
            HitSignalsViewModel.IsActive = false;
            base.Deactivate(resetTest);
        }

        protected override void CreateSidePanels() => UpdateSidePanels();

        /// <summary>Builds the side panels of the selected test again.</summary>
        protected virtual void UpdateSidePanels()
        {
        }

        public override bool CommandExecuter(Commands command) => SelectedTest?.CommandExecuter(command) ?? false;

        public override void OnDataUpdated()
        {
            foreach (var test in m_tests) test.OnDataUpdated();
        }
    }
}
