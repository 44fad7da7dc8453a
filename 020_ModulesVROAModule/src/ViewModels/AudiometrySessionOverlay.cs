/*
 * Draws an earlier session's audiogram curves for one test in grey. The controller makes one such
 * view model per session. Each view model goes through the session's data sets of that test, takes
 * the audiometry curves from them, and adds each curve as a grey curve inside a legend. No
 * copy-to-current action is supplied.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// An earlier session's audiogram curves of the test, drawn in grey beside the current ones.
    /// </summary>
    public class AudiometrySessionOverlayViewModel : BaseSessionOverlayViewModel
    {
        protected readonly AudSettings m_audSettings;

        public AudiometrySessionOverlayViewModel(ISession session, TestId testId, AudSettings audSettings, Action<ISession> copyToCurrent)
            : base(session, testId, copyToCurrent)
        {
            m_audSettings = audSettings;
            UpdateCurves();
        }

        protected override void UpdateCurves()
        {
            // Any call made before the audio settings are assigned adds nothing, because curve
            // view models need those settings.
            if (m_audSettings == null)
                return;

            // Only data sets of this test that are audiometry data sets give curves.
            foreach (var dataSet in m_session.Where(d => d.TestId == m_testId).OfType<AudiometryDataSet>())
            {
                foreach (var curve in dataSet.OfType<AudiometryCurveData>())
                {
                    m_legends.Add(new AudiogramLegendViewModel(new AudiogramCurveViewModel(curve, m_audSettings) { Color = Colors.Gray }));
                }
            }
        }
    }

    /// <summary>
    /// Offers the client's earlier sessions of the module that hold the test as audiogram overlays.
    /// </summary>
    public class AudiometrySessionOverlayController : BaseSessionOverlayController
    {
        public AudiometrySessionOverlayController(ModuleId moduleId, TestId testId, IModuleController moduleController)
            : base(moduleId, testId, moduleController)
        {
        }

        protected override BaseSessionOverlayViewModel CreateSessionOverlayViewModel(ISession session, TestId testId)
        {
            // Passes the audio settings held by the base controller, and null as the copy action.
            return new AudiometrySessionOverlayViewModel(session, testId, m_audSettings, null);
        }
    }
}
