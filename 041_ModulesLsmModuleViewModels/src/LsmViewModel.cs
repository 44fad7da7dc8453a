using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Modules.LsmModule.ViewModels.LiveSpeechMap;
using Modules.LsmModule.ViewModels.LsmCompact;
using Modules.LsmModule.ViewModels.Percentile;
using Modules.RemModule.ViewModels;
using Modules.RemModule.ViewModels.RemCommon;
using Seldavex.MvvmTools.Commands;

namespace Modules.LsmModule.ViewModels
{
    /// <summary>
    /// The live speech mapping module view model: beside the audiogram test of the REM base, the
    /// live speech map in SPL and in HL (one test view model under two tests) and the percentile
    /// analysis, with the LSM signals and side panels and the compact on-top window.
    /// </summary>
    public class LsmViewModel : BaseRemViewModel
    {
        private LsmTestViewModel m_lsmTestViewModel;

        public LsmViewModel(Modules.BaseModule.Module module) : base(module)
        {
        }

        protected override void Construct()
        {
            bool isConstructed = m_audTestViewModel != null;
            base.Construct();
            if (isConstructed) return;
            m_lsmTestViewModel = new LsmTestViewModel(this);
            Tests.Add(new LsmTestWrapper(m_lsmTestViewModel, TestId.LiveSpeechMap));
            Tests.Add(new LsmTestWrapper(m_lsmTestViewModel, TestId.HlLiveSpeechMap));
            Tests.Add(new PercentileTestViewModel(this));
        }

        public override ISignalSettings SignalSettings => RemSettings.LsmSettings.SignalLsmSettings;

        protected override RemSignalsViewModel CreateSignalsViewModel() =>
            new RemSignalsViewModel(ModuleController, SignalSettings, PlaylistManager, new ManualCommand(() => ShowSetup(true)));

        protected override OverlaySidePanelViewModel CreateOverlaySidePanelViewModel() => new OverlaySidePanelViewModel(this);

        protected override FittingSidePanelViewModel CreateFittingSidePanelViewModel() =>
            new FittingSidePanelViewModel(this, TargetCalculatorManager, null, TestId.LiveSpeechMap);

        protected override void OpenOnTopWindow()
        {
            if (m_lsmTestViewModel != null) ModuleController.DialogHelper.ShowWindow(new LsmCompactViewModel(m_lsmTestViewModel, this));
        }
    }
}
