/*
 * Fills the REM module's test list and supplies the view models the base class creates through its
 * factory overrides. Construct adds the seven REUR-to-REOG tests in array order, then RECD and
 * MPO, and does so only on its first call. The on-top compact window opens over the selected
 * REUR-to-REOG test, or else over REAR.
 */
using System.Linq;
using Seldavex.MvvmTools.Commands;
using Common.Interfaces.Enums;
using Modules.RemModule.ViewModels.Mpo;
using Modules.RemModule.ViewModels.Recd;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.ViewModels.RemCompact;
using Modules.RemModule.ViewModels.ReXr;

namespace Modules.RemModule.ViewModels
{
    /// <summary>
    /// The REM module view model: the REM tests (REUR, REUG, REAR, REAG, REIG, occlusion REOR/REOG,
    /// RECD, MPO) beside the audiogram test of the base, its signals and side panels, and the
    /// compact on-top window over the REAR/REAG/REIG test.
    /// </summary>
    public class RemViewModel : BaseRemViewModel
    {
        private static readonly TestId[] s_reXrTests =
            { TestId.REUR, TestId.REUG, TestId.REAR, TestId.REAG, TestId.REIG, TestId.REOR, TestId.REOG };

        public RemViewModel(Modules.BaseModule.Module module) : base(module)
        {
        }

        protected override void Construct()
        {
            // A non-null audiogram test view model is taken as the sign of an earlier Construct;
            // it is read before base.Construct runs so that a repeat call returns without adding
            // the REM tests twice.
            bool isConstructed = m_audTestViewModel != null;
            base.Construct();
            if (isConstructed) return;
            // Each test's RequireReur flag comes from its own test id.
            foreach (var testId in s_reXrTests) Tests.Add(new ReXrTestViewModel(this, testId) { RequireReur = testId.RequireReur() });
            Tests.Add(new RecdTestViewModel(this));
            Tests.Add(new MpoTestViewModel(this));
        }

        protected override RemSignalsViewModel CreateSignalsViewModel() =>
            new RemSignalsViewModel(ModuleController, SignalSettings, PlaylistManager, new ManualCommand(() => ShowSetup(true)));

        protected override OverlaySidePanelViewModel CreateOverlaySidePanelViewModel() => new OverlaySidePanelViewModel(this);

        protected override FittingSidePanelViewModel CreateFittingSidePanelViewModel() =>
            new FittingSidePanelViewModel(this, TargetCalculatorManager, null, TestId.REIG);

        protected override void OpenOnTopWindow()
        {
            // When the selected test is RECD, MPO or the audiogram, the window falls back to REAR;
            // if no REAR test is found, no window opens.
            var test = SelectedTest as ReXrTestViewModel ?? Tests.OfType<ReXrTestViewModel>().FirstOrDefault(t => t.TestId == TestId.REAR);
            if (test != null) ModuleController.DialogHelper.ShowWindow(new RemCompactViewModel(test, this));
        }
    }
}
