using System.Windows;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.ViewModels.Tests;
using Modules.HitModule.Views.Common;

namespace Modules.HitModule.ViewModels
{
    /// <summary>
    /// The HIT test battery of the hearing aid in the coupler: the frequency tests (frequency
    /// response, OSPL90, full-on gain) and reference test gain, input/output, attack/release,
    /// harmonic distortion and equivalent input noise, of which the selected one is shown and run.
    /// </summary>
    internal class HitTestWrapperViewModel : BaseHitTestWrapperViewModel, IHitTestViewModel
    {
        public HitTestWrapperViewModel(HitModuleViewModel hitModuleViewModel) : base(TestId.Hit, hitModuleViewModel)
        {
            m_tests.Add(new FrequencyTestViewModel(hitModuleViewModel, this, TestId.FrequencyResponse));
            m_tests.Add(new FrequencyTestViewModel(hitModuleViewModel, this, TestId.Ospl90));
            m_tests.Add(new FrequencyTestViewModel(hitModuleViewModel, this, TestId.FullOnGain));
            m_tests.Add(new HitResultTestViewModel(hitModuleViewModel, TestId.ReferenceTestGain));
            m_tests.Add(new HitResultTestViewModel(hitModuleViewModel, TestId.InputOutput));
            m_tests.Add(new HitResultTestViewModel(hitModuleViewModel, TestId.AttackRelease));
            m_tests.Add(new HitResultTestViewModel(hitModuleViewModel, TestId.HarmonicDistortion));
            m_tests.Add(new HitResultTestViewModel(hitModuleViewModel, TestId.EquivalentInputNoise));
        }

        /// <summary>The device runs HIT only through its programming interface: no fitting tests.</summary>
        public bool ApiOnly => m_hitModuleViewModel.Hardware?.Device?.GetInterface<IFeatureControl>()?.IsAllowed(HitFeature.ApiOnly) ?? false;

        /// <summary>Selecting another test while active stops the one shown and starts the new one.</summary>
        public override ITest SelectedTest
        {
            get => base.SelectedTest;
            set
            {
                var old = base.SelectedTest;
                if (value == old) return;
                if (IsActive) old?.Deactivate(false);
                base.SelectedTest = value;
                if (IsActive) value?.Activate();
            }
        }

        public override void Activate(bool resetTest = true)
        {
            if (IsActive) return;
            base.Activate(resetTest);
            if (SelectedTest == null) base.SelectedTest = m_tests[0];
            SelectedTest.Activate(resetTest);
        }

        public override void Deactivate(bool resetTest = true)
        {
            if (!IsActive) return;
            SelectedTest?.Deactivate(resetTest);
            base.Deactivate(resetTest);
        }

        protected override HitSignalsViewModel CreateSignalsViewModel() => new HitSignalsViewModel(TestId, m_hitSettings.HitSignalSettings);

        protected override ISetup GenerateSetup() => new HitTestSetupViewModel(m_hitModuleViewModel, m_hitSettings.HitTestSettings);

        protected override FrameworkElement GenerateView() => new HitTestView(this);
    }
}
