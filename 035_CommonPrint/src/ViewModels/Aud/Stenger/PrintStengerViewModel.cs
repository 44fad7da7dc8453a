using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Aud.Stenger;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.Views.Aud.Stenger;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Stenger;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Common.Print.ViewModels.Aud.Stenger
{
    /// <summary>
    /// Print element view model for the print stenger view
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintStengerViewModel : PrintElementEarsideViewModel, IStengerDataViewModel
    {
        /// <summary>
        /// The default width of the print element
        /// </summary>
        public override double? DefaultWidth
        {
            get { return DefaultHalfPageWidth; }
        }

        /// <summary>
        /// The default height of the print element
        /// </summary>
        public override double? DefaultHeight
        {
            get { return 430.0; }
        }

        #region Fields
        private AudSettings m_audSettings;
        private StengerGraphViewModel m_audiogramVm;
        private ISession m_audSession;
        private StengerCurveData m_stengerCurveData;

        private readonly IObservableCollection<AudiogramCurveViewModel> m_audiogramCurveViewModels =
            new AsyncObservableCollection<AudiogramCurveViewModel>();

        private readonly IObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels =
            new AsyncObservableCollection<AudiogramCurveViewModel>();



        #endregion

        #region Construction and Initialisation
        /// <summary>
        /// Constructor
        /// </summary>
        public PrintStengerViewModel()
        {
            Name = PrintModuleResources.AUDStengerHeader;

            // This element always shows both ears together and cannot be switched to one side.
            m_canSwapEarsides = false;
            m_earside = Earside.Both;
            GroupId = PrintElementGroupId.Aud;

            StatusText = Name;
        }

        /// <summary>
        /// Updates the graph view model
        /// </summary>
        private void UpdateGraphView(bool force = false)
        {
            if (m_audiogramVm == null)
                m_audiogramVm = new StengerGraphViewModel(m_earside, this, null)
                {
                    AsIcon = true,
                    IsPrinting = true
                };

            m_audiogramVm.Earside = m_earside;
            if (Content == null || force)
                // ReSharper disable once ExplicitCallerInfoArgument
                Content = new StengerGraphView(m_audiogramVm);
        }

        /// <summary>
        /// Calls the base Load and then sets the print element specific properties
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);

            m_audSettings = SettingsManager.GetSetting<AudSettings>();
            UpdateGraphView(true);
            UpdateAudogramCurves();

            // Load returns true even when no content exists, unlike the HIT element.
            if (Content != null && !printing && SettingsView == null)
                SettingsView = new EmptyElementSettingsView();

            return true;
        }
        #endregion

        public bool? StengerTestResult
        {
            // The result is read straight from the session on each access rather than from
            // StengerCurveData, and is null when no session or Stenger data set exists.
            get { return (m_audSession?.FirstOrDefault(n => n.TestId == TestId.Stenger) as StengerDataSet)?.GetStengerResult(); }
        }

        public StengerCurveData StengerCurveData
        {
            set
            {
                // StengerTestResult is recomputed from the session, so it is raised only when the
                // curve data actually changes.
                if (SetProperty(value, ref m_stengerCurveData))
                {
                    OnPropertyChanged(nameof(StengerTestResult));
                }
            }
            get { return m_stengerCurveData; }
        }

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels
        {
            get { return m_audiogramCurveViewModels; }
        }

        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels
        {
            get { return m_overlayAudiogramCurveViewModels; }
        }

        public AudSettings AudSettings
        {
            get { return m_audSettings; }
        }

        protected override void OnEarsideChanged()
        {
            UpdateGraphView();
            UpdateAudogramCurves();
        }

        private void UpdateAudogramCurves()
        {
            // Curves are cleared first, so a missing session or tone data set leaves an empty
            // graph rather than stale curves.
            m_audiogramCurveViewModels.Clear();

            if (Content == null)
                return;

            AudiometryDataSet dataSet = m_audSession?.FirstOrDefault(n => n.TestId == TestId.Audiometry) as AudiometryDataSet;
            // Without pulsed tone audiometry data no audiogram curves are added, but the Stenger
            // curve is still taken from this session below.
            // With Both selected every ear's curves are added; otherwise only the curves of the
            // selected ear.
            if (dataSet != null)
                foreach (var curveData in dataSet.Where(n => n.Earside == m_earside || m_earside == Earside.Both))
                    m_audiogramCurveViewModels.Add(new AudiogramCurveViewModel(curveData, m_audSettings));

            StengerDataSet stengerDataSet = m_audSession?.FirstOrDefault(n => n.TestId == TestId.Stenger) as StengerDataSet;
            // Only the first Stenger curve in the data set is shown; null is passed on when the
            // session has none.
            StengerCurveData = stengerDataSet?.FirstOrDefault();
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// The sessions for this print element
        /// </summary>
        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            set
            {
                base.Sessions = value;
                if (Sessions != null)
                {
                    // Only the first audiometry session is used; with sessions set to null the
                    // previous session is kept.
                    m_audSession = Sessions.FirstOrDefault(n => ((ISessionData)n).ModuleId == ModuleId.Aud);
                }
                // The curves are built before UpdateGraphView here, so before Load has created
                // Content they are skipped and filled in later by Load.
                UpdateAudogramCurves();
                UpdateGraphView();
            }
            get => base.Sessions;
        }

        #endregion
    }
}
