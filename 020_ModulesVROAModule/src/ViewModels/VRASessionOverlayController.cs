/*
 * Supplies session overlays for the VRA tests: the controller keeps a view-log action and hands it
 * to each overlay view model it creates. The overlay exposes a ViewLogCommand that runs that
 * action for its session, but only for the screening VRA test.
 */
using Common.Config.TestSettings.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Commands;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using System;

namespace Modules.VROAModule.ViewModels
{
    public class VRASessionOverlayViewModel : AudiometrySessionOverlayViewModel
    {
        internal VRASessionOverlayViewModel(ISession session, TestId testId, AudSettings audSettings, Action<ISession> viewLog)
            : base(session, testId, audSettings, null)
        {
            // For other tests, or when no action is given, ViewLogCommand stays null.
            if ((testId == TestId.ScreeningVRA) && (viewLog != null))
            {
                ViewLogCommand = new ManualCommand(()=>viewLog(session));
            }
        }

        public System.Windows.Input.ICommand ViewLogCommand { get; }
    }


    public class VRASessionOverlayController : AudiometrySessionOverlayController
    {
        private readonly Action<ISession> m_viewLogAction;

        public VRASessionOverlayController(TestId testId, IModuleController moduleController, Action<ISession> viewLog) : base(ModuleId.VROA, testId, moduleController)
        {
            m_viewLogAction = viewLog;
        }

        protected override BaseSessionOverlayViewModel CreateSessionOverlayViewModel(ISession session, TestId testId)
        {
            // Uses the stored test id and the settings held by the base, plus the view-log action
            // from the constructor.
            return new VRASessionOverlayViewModel(session, m_testId, m_audSettings, m_viewLogAction);
        }
    }
}
