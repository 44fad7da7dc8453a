/*
 * Lets the word-recognition view copy curves from an earlier session into the current data set.
 * The constructor gives this controller a typed view of the base overlay curve list. Each overlay
 * view model created here gets CopyToCurrent as its callback. When a session is chosen, curves
 * that match by ear side, threshold type and transducer type are replaced, and the other curves
 * are added as clones.
 */
using Common.Data.Aud.Speech;
using Common.Data.Aud.WordRecognition;
using Common.Localization.Properties;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Speech;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SuiteTools;
using System;
using System.Linq;
using System.Windows;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.AudModule.ViewModels.WordRecognition
{
    public class SpeechSessionOverlayController : BaseSessionOverlayController
    {
        #region Constructors

        public SpeechSessionOverlayController(ModuleId moduleId, TestId testId, IModuleController moduleController)
            : base(moduleId, testId, moduleController)
        {
            // Gives OverlayWrCurveViewModels the base overlay curve list, cast to word-recognition
            // curve view models.
            m_overlayWrCurveViewModels = new CastObservableCollection<ICurveViewModel, WordRecognitionCurveViewModel>(m_overlayCurveViewModels);
        }
        public SpeechSessionOverlayController(IModuleController moduleController)
        : this(ModuleId.Aud, TestId.WordRecognition, moduleController)
        {
        }


        #endregion

        protected override BaseSessionOverlayViewModel CreateSessionOverlayViewModel(ISession session, TestId testId)
        {
            return new SpeechSessionOverlayViewModel(session, m_testId, m_audSettings, CopyToCurrent);
        }

        private WordRecognitionDataSet WrDataSet => m_dataSet as WordRecognitionDataSet;

        #region Properties

        private readonly IObservableCollection<WordRecognitionCurveViewModel> m_overlayWrCurveViewModels;
        public IObservableCollection<WordRecognitionCurveViewModel> OverlayWrCurveViewModels => m_overlayWrCurveViewModels;

        #endregion

        protected void CopyToCurrent(ISession session)
        {
            // Takes the first data set of this test from the session. First throws if there is no
            // such set, and the cast throws if the set is not a word-recognition set.
            var curveToCopy = (WordRecognitionDataSet)session.First(n => n.TestId == m_testId);
            // Asks once, before any change, when at least one incoming curve would overwrite an
            // existing one. Answering No leaves the current data set untouched.
            if (curveToCopy.Any(d1 => WrDataSet.Any(d2 => IsSameCurve(d1, d2))))
            {
                if (!SuiteProps.QuestionMessageBox(Resources.DataAlreadyExists, null, MessageBoxButton.YesNo))
                {
                    return;
                }
            }

            foreach (var newData in curveToCopy)
            {
                // Each incoming curve replaces at most one existing curve, the first match, and is
                // added as a clone rather than as the session's own object.
                var SameUUIdCurve = WrDataSet.FirstOrDefault(d => IsSameCurve(d, newData));

                if (SameUUIdCurve != null)
                {
                    WrDataSet.Remove(SameUUIdCurve);
                }
                WrDataSet.Add((WordRecognitionCurveData)newData.Clone());
            }
        }

        /// <summary>
        /// Two curves count as the same when ear side, threshold type and transducer type agree.
        /// Curves with no transducer data both yield null and so match each other.
        /// </summary>
        internal static bool IsSameCurve(SpeechCurveData d1, SpeechCurveData d2)
        {
            return d1.Earside == d2.Earside && d1.ThresholdType == d2.ThresholdType && d1.TransducerData?.Transducer?.Type == d2.TransducerData?.Transducer?.Type;
        }
    }
}
