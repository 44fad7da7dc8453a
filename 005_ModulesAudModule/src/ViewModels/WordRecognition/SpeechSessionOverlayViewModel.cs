/*
 * Builds the overlay entry for one earlier session. Each word-recognition curve of the configured
 * test becomes a gray legend item, and the copy callback is handed to the base overlay view model.
 */
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Speech;
using Common.Data.Aud.WordRecognition;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Speech;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Modules.BaseModule.ViewModels.Common;
using System;
using System.Linq;
using System.Windows.Media;

namespace Modules.AudModule.ViewModels.WordRecognition
{
    public class SpeechSessionOverlayViewModel : BaseSessionOverlayViewModel
    {
        protected readonly AudSettings m_audSettings;

        #region Constructors

        public SpeechSessionOverlayViewModel(ISession session, TestId testId, AudSettings audSettings,
            Action<ISession> copyToCurrent)
            : base(session, testId, copyToCurrent)
        {
            m_audSettings = audSettings;
            UpdateCurves();
        }

        #endregion

        #region Private Methods

        protected override void UpdateCurves()
        {
            // Returns early while settings are null, which covers any call made before the
            // constructor assigns them.
            if (m_audSettings == null)
            {
                return;
            }

            // Only data sets of this test that are word-recognition sets add legends, and data
            // sets of other types are skipped.
            foreach (var d in m_session.Where(d => d.TestId == m_testId))
            {
                if (d is WordRecognitionDataSet ds)
                {
                    foreach (WordRecognitionCurveData dr in ds)
                    {
                        // Each curve becomes one legend entry holding a gray curve view model.
                        m_legends.Add(
                            new WordRecognitionLegendViewModel(
                                new WordRecognitionCurveViewModel(dr, null, null) { Color = Colors.Gray }, null));
                    }
                }
            }
        }

        #endregion
    }
}
