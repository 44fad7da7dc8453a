/*
 * Watches the audiology session held by the module controller and reruns the compliance rules when
 * its data changes. Activate subscribes to the session list and picks the first session whose
 * ModuleId is Aud. SetAudSession moves the handlers to that session. RecalculateAllDataSets then
 * looks up its tone, speech and word data sets, hooks their change events and attaches an
 * AudiogramObserver to each curve. Curve edits arrive in OnCurveChanged, which records ear and
 * transducer details and calls Check. Check shows the compliance window, runs the rule classes
 * against the three data sets and copies the window's infraction dictionary into the first tone
 * data item's ExtraData.
 */
using Cores.Compliance.ViewModels;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Common;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Config.TestSettings.Aud;

namespace Cores.Compliance.Aud
{
    public class AudComplianceControl : Seldavex.MvvmTools.Helpers.Implementations.PropertyChangeHelper
    {
        #region Members
        /// <summary>
        /// Guards Activate and Deactivate, so calling either twice neither subscribes twice nor
        /// unsubscribes twice.
        /// </summary>
        private bool m_isActive;
        /// <summary>
        /// The watched session. It is null while inactive or when the session list holds no Aud
        /// session.
        /// </summary>
        private ISession m_audSession;
        /// <summary>
        /// Ear and transducer of the last curve change, replaced only when either differs. The two
        /// collection handlers skip Check until a curve change has set it.
        /// </summary>
        private CurveDetails m_audObsDetails;
        private bool m_changedTransducer;
        /// <summary>
        /// At most one observer per curve, matched by reference. The list is cleared on a session
        /// switch and when a data set or the session reports a remove or reset.
        /// </summary>
        private readonly IList<AudiogramObserver> m_audObservers = new List<AudiogramObserver>();
        /// <summary>
        /// Created on the first recalculation and never replaced afterwards, so its infraction
        /// dictionary outlives session switches.
        /// </summary>
        private ComplianceWindowViewModel m_complianceWindowVM;
        /// <summary>
        /// Created on the first Check from the curve details of that moment, then reused by every
        /// later check.
        /// </summary>
        private MissingValueCompliance m_missing;
        /// <summary>
        /// These three are cached by RecalculateAllDataSets. Each is null when the session has no
        /// data set of that test or when the data set is of another class.
        /// </summary>
        private SpeechRecognitionDataSet m_srtDataSet;
        private AudiometryDataSet m_toneDataSet;
        private WordRecognitionDataSet m_wrDataSet;
        #endregion

        #region Constructors
        public AudComplianceControl()
        {
            // Current always points to the most recently constructed instance.
            Current = this;
        }

        #endregion

        #region Properties
        internal static AudComplianceControl Current { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// Raised by SendEvent. ComplianceWindowViewModel subscribes to it in its constructor.
        /// </summary>
        public event Action<AudComplianceEvent> ComplianceNotification;
        #endregion

        #region Methods
        /// <summary>
        /// Starts watching the AUD session of the module controller, and the session list for a
        /// new AUD session.
        /// </summary>
        public void Activate()
        {
            if (m_isActive)
                return;
            m_isActive = true;
            // The list is subscribed before the first lookup, so a session added later is picked
            // up by OnSessionsCollectionChanged.
            var sessions = SeldavexServiceProvider.Resolve<IModuleController>().Sessions;
            sessions.CollectionChanged += OnSessionsCollectionChanged;
            SetAudSession(sessions.FirstOrDefault(s => s.ModuleId == ModuleId.Aud));
        }

        public void Deactivate()
        {
            if (!m_isActive)
                return;
            m_isActive = false;
            SeldavexServiceProvider.Resolve<IModuleController>().Sessions.CollectionChanged -= OnSessionsCollectionChanged;
            // Passing null detaches every session, data set and curve handler and returns before
            // any recalculation.
            SetAudSession(null);
        }

        /// <summary>
        /// Runs on every curve change, and on session or data set changes once curve details exist.
        /// Showing the window is wrapped on its own, so a dialog failure is reported in a message
        /// box and the rule checks still run.
        /// </summary>
        internal void Check(string method)
        {
            try
            {
                if (m_complianceWindowVM != null)
                {
                    IModuleController moduleController = SeldavexServiceProvider.Resolve<IModuleController>();
                    moduleController.DialogHelper.ShowWindow(m_complianceWindowVM);
                    moduleController.DialogHelper.BringToFront(m_complianceWindowVM);
                }
            }
            catch (Exception ex)
            {
                SuiteProps.ErrorMessageBox(ex.Message, null);
            }

            // All rule objects except the missing-value one are created afresh on each call.
            TransducerCompliance transducerCompliance = new TransducerCompliance();
            transducerCompliance.UsingNonProtocolTransducer(m_toneDataSet);
            // The missing-value rule is kept in m_missing and receives the latest curve details
            // through CheckObs before it checks the required frequencies.
            if (m_missing == null)
                m_missing = new MissingValueCompliance(m_audObsDetails);
            m_missing.CheckObs(m_audObsDetails);
            m_missing.MissingRequiredFrequencies(m_toneDataSet);

            var interoctave = new InteroctaveCompliance();
            interoctave.MissedInteroctaveChecks(m_toneDataSet);

            var rangeCompliance = new RangeToleranceCompliance();
            // ExcessiveUseOfSkip and EffectiveMaskingRules are overloaded by data set type, so one
            // rule object covers the tone, speech and word tests. Any of the data sets passed may
            // be null.
            rangeCompliance.BoneNeededOnSecondEar(m_toneDataSet);
            rangeCompliance.MinimumPlayingTime(m_srtDataSet);
            rangeCompliance.BeyondPTASRTThreshold(m_toneDataSet, m_srtDataSet);
            rangeCompliance.ExcessiveUseOfSkip(m_toneDataSet);
            rangeCompliance.ExcessiveUseOfSkip(m_srtDataSet);
            rangeCompliance.ExcessiveUseOfSkip(m_wrDataSet);
            rangeCompliance.EffectiveMaskingRules(m_toneDataSet);
            rangeCompliance.EffectiveMaskingRules(m_toneDataSet, m_srtDataSet);
            rangeCompliance.EffectiveMaskingRules(m_toneDataSet, m_wrDataSet);

            // Stores the window's current infraction dictionary on the first tone data item, or
            // null when no window exists. Nothing is stored when the tone data set is null or
            // empty.
            if (m_toneDataSet?.FirstOrDefault() != null)
                m_toneDataSet.FirstOrDefault().ExtraData = m_complianceWindowVM?.Infractions;

        }

        /// <summary>
        /// Internal so compliance classes in this assembly can publish results. Nothing happens
        /// when no handler is attached.
        /// </summary>
        internal void SendEvent(AudComplianceEvent complianceEvent)
        {
            ComplianceNotification?.Invoke(complianceEvent);
        }

        /// <summary>
        /// Only items that implement IBaseAudiometryCurveData get an observer. Other items in the
        /// data set are skipped.
        /// </summary>
        private void AddObserverCurveData(IEnumerable audDataSet)
        {
            foreach (object item in audDataSet)
            {
                var audCurveData = item as IBaseAudiometryCurveData;
                if (audCurveData != null)
                {
                    // Exclude any curves we are currently monitoring.
                    // Only add a single observer to each
                    if (!m_audObservers.Any(o => o.CurveData == audCurveData))
                    {
                        // Watch for changes in this curve
                        var obs = new AudiogramObserver(audCurveData, OnCurveChanged);
                        m_audObservers.Add(obs);
                    }
                }
            }
        }

        /// <summary>
        /// A snapshot of a curve's ear and transducer, compared in OnCurveChanged to detect a
        /// switch.
        /// </summary>
        private CurveDetails GetObsDetails(AudiogramObserver audObserver) => new CurveDetails()
        {
            Earside = audObserver.CurveData.Earside,
            TransducerData = audObserver.CurveData.TransducerData
        };

        /// <summary>
        /// Remove and Reset both leave NewItems null, so both drop every observer, and
        /// RecalculateAllDataSets then re-creates observers for the curves still present. On an
        /// add, Check runs against the data sets cached before this change, before they are looked
        /// up again.
        /// </summary>
        private void OnAudDataSetCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only clear data on remove
            if (args.NewItems == null)
            {
                m_audObservers.Clear();
            }
            else
            {
                if(m_audObsDetails != null)
                    Check("OnAudDataSetCollectionChanged");
            }

            RecalculateAllDataSets("OnAudDataSet");
        }

        /// <summary>
        /// Unlike the data set handler, this one recalculates first, so Check sees data sets that
        /// were just added to or removed from the session.
        /// </summary>
        private void OnAudSessionCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only clear data on remove
            if (args.NewItems == null)
            {
                m_audObservers.Clear();
            }
            RecalculateAllDataSets("OnAudSession");
            if (m_audObsDetails != null)
                Check("OnAudSessionCollectionChanged");
        }

        /// <summary>
        /// Example: stored details name the left ear and the changed curve is on the right ear, so
        /// the flag is true and the right-ear details replace them. A later change on the same ear
        /// with the same transducer type leaves them as they are. While nothing is stored, the
        /// null-conditional yields null, which differs from the new value, so the first change
        /// stores its details.
        /// </summary>
        private void OnCurveChanged(AudiogramObserver audObserver)
        {
            // Get the Obs Data

            CurveDetails d = GetObsDetails(audObserver);

            m_changedTransducer
                = m_audObsDetails?.TransducerData?.Type != d.TransducerData.Type
                    || m_audObsDetails?.Earside != d.Earside;
            if(m_changedTransducer)
                m_audObsDetails = d;

            // Verify for any problems
            Check("OnCurveChanged");
        }

        private void OnSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Picks the first Aud session again on any change to the session list. SetAudSession
            // returns at once when it is the same session.
            SetAudSession(((IEnumerable<ISession>)sender).FirstOrDefault(s => s.ModuleId == ModuleId.Aud));
        }

        /// <summary>
        /// Moves the handlers from the watched session to <paramref name="audSession"/>; the curves
        /// of the old session are no longer observed.
        /// </summary>
        private void SetAudSession(ISession audSession)
        {
            if (m_audSession == audSession)
                return;
            if (m_audSession != null)
                m_audSession.CollectionChanged -= OnAudSessionCollectionChanged;
            // Data set handlers are removed before the cached references change, because
            // RecalculateAllDataSets only reattaches to the data sets it finds in the new session.
            foreach (var dataSet in new INotifyCollectionChanged[] { m_toneDataSet, m_srtDataSet, m_wrDataSet })
                if (dataSet != null)
                    dataSet.CollectionChanged -= OnAudDataSetCollectionChanged;
            foreach (var observer in m_audObservers)
            {
                observer.AudiogramChangedEvent -= OnCurveChanged;
                observer.CurveData = null;
            }
            m_audObservers.Clear();
            m_audSession = audSession;
            // A null session leaves the cached data sets and the window as they are.
            if (m_audSession == null)
                return;
            m_audSession.CollectionChanged += OnAudSessionCollectionChanged;
            RecalculateAllDataSets("SetAudSession");
        }

        /// <summary>
        /// Needs m_audSession to be non-null. For each TestId it takes the first data set, and the
        /// as cast turns a data set of an unexpected class into null.
        /// </summary>
        private void RecalculateAllDataSets(string v)
        {
            m_toneDataSet = m_audSession.Where(d => d.TestId == TestId.Audiometry).FirstOrDefault() as AudiometryDataSet;
            UpdateDataSet(m_toneDataSet);

            m_srtDataSet = m_audSession.Where(d => d.TestId == TestId.SpeechRecognition).FirstOrDefault() as SpeechRecognitionDataSet;
            UpdateDataSet(m_srtDataSet);

            m_wrDataSet = m_audSession.Where(d => d.TestId == TestId.WordRecognition).FirstOrDefault() as WordRecognitionDataSet;
            UpdateDataSet(m_wrDataSet);
            try
            {
                // The window model is built once, then shown and brought to front on every
                // recalculation. A failure is reported in a message box and not rethrown.
                if (m_complianceWindowVM == null && m_complianceWindowVM == null)
                {
                    m_complianceWindowVM = new ComplianceWindowViewModel(this);
                }
                IModuleController moduleController = SeldavexServiceProvider.Resolve<IModuleController>();
                moduleController.DialogHelper.ShowWindow(m_complianceWindowVM);
                moduleController.DialogHelper.BringToFront(m_complianceWindowVM);
            }
            catch (Exception ex)
            {
                SuiteProps.ErrorMessageBox(ex.Message, null);
            }
        }

        private void UpdateAudCurves(IDataSet dataSet)
        {
            IEnumerable se = dataSet as IEnumerable;
            if (se != null)
            {
                AddObserverCurveData(se);
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription, although this runs on
        /// every recalculation. Only data sets whose TestId maps to the Aud module get curve
        /// observers.
        /// </summary>
        private void UpdateDataSet(IDataSet dataSet)
        {
            if (dataSet == null)
                return;

            var col = dataSet as INotifyCollectionChanged;
            if (col != null)
            {
                col.CollectionChanged -= OnAudDataSetCollectionChanged;
                col.CollectionChanged += OnAudDataSetCollectionChanged;
            }
            if (dataSet.TestId.ToModuleId() != ModuleId.Aud)
                return;

            UpdateAudCurves(dataSet);
        }
        #endregion

    }

    /// <summary>
    /// Adds nothing to ComplianceEvent. It is the type carried by ComplianceNotification and
    /// created by BaseAudValidationClass.
    /// </summary>
    public class AudComplianceEvent : ComplianceEvent
    {
        #region Constructors
        public AudComplianceEvent()
        {
        }

        #endregion

        #region Properties
        #endregion

        #region Methods
        #endregion
    }

    /// <summary>
    /// HasData is set to true by the constructor.
    /// </summary>
    internal class CurveDetails
    {
        public CurveDetails()
        {
            HasData = true;
        }

        #region Properties
        public Common.Interfaces.Enums.Earside Earside { get; set; }
        public bool HasData { get; set; }
        public TransducerData TransducerData { get; set; }
        #endregion

        #region Methods
        #endregion
    }
}
