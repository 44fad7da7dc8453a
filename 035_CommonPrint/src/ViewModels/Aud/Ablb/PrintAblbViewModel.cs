/*
 * Provides the printable ABLB graph element, which wraps a single AblbGraphViewModel in an
 * AblbGraphView and exposes curve collections for it. Load reads the aud settings, forces a fresh
 * graph view and then refreshes the curves. An earside change or a Sessions assignment reuses the
 * same graph view model and refreshes the curves again. The element starts on both ears, and
 * DoesCurveQualify filters curves against the current earside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Ablb;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Ablb;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.Views.Aud.Ablb;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Aud.Ablb
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class PrintAblbViewModel : PrintElementEarsideViewModel, IAblbDataViewModel
    {
        private AudSettings m_audSettings;

        private AblbGraphViewModel m_audiogramVm;

        /// <summary>
        /// Both curve collections are created once and only exposed by reference, so anything
        /// holding them sees later refreshes of their contents.
        /// </summary>
        private readonly IObservableCollection<AudiogramCurveViewModel> m_audiogramCurveViewModels = new AsyncObservableCollection<AudiogramCurveViewModel>();

        private readonly IObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels = new AsyncObservableCollection<AudiogramCurveViewModel>();

        private ISession m_audSession;

        private AblbCurveData m_ablbCurveData;

        public PrintAblbViewModel()
        {
            // The backing fields are set directly, so the element starts with both ears shown and
            // with earside swapping turned off.
            m_canSwapEarsides = false;

            m_earside = Earside.Both;

            Name = Localization.Properties.PrintModuleResources.ABLBGraphHeader;
            GroupId = Data.Enums.PrintElementGroupId.Aud;
            StatusText = Name;
        }

        public override double? DefaultWidth => DefaultHalfPageWidth;

        public override double? DefaultHeight => 430;

        /// <summary>
        /// The graph view model is created only once and then kept, and each later call copies the
        /// current earside into it. A new AblbGraphView is built only when there is no content yet
        /// or force is true, so an earside change reuses the existing view.
        /// </summary>
        private void UpdateGraphView(bool force = false)
        {
            if (m_audiogramVm == null)
            {
                // IsPrinting and AsIcon are set only here at creation, and no later call changes
                // them.
                m_audiogramVm = new AblbGraphViewModel(m_earside, this, null)
                {
                    IsPrinting = true,
                    AsIcon = true
                };
            }

            m_audiogramVm.Earside = m_earside;

            if (Content == null || force)
            {
                Content = new AblbGraphView(m_audiogramVm);
            }
        }

        public override bool Load(bool printing)
        {
            base.Load(printing);

            m_audSettings = SettingsManager.GetSetting<AudSettings>();

            // Forced, so every load wraps the kept graph view model in a new view.
            UpdateGraphView(true);

            UpdateAudogramCurves();

            if (Content != null && !printing)
            {
                SettingsView = new EmptyElementSettingsView();
            }

            return true;
        }

        public AblbCurveData AblbCurveData
        {
            get => m_ablbCurveData;
            set => SetProperty(value, ref m_ablbCurveData);
        }

        [XmlIgnore]
        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => m_audiogramCurveViewModels;

        [XmlIgnore]
        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels => m_overlayAudiogramCurveViewModels;

        [XmlIgnore]
        public AudSettings AudSettings => m_audSettings;

        protected override void OnEarsideChanged()
        {
            // The graph view model gets the new earside before the curves are refreshed.
            UpdateGraphView();

            UpdateAudogramCurves();
        }
        
        [CloneIgnore]
        [XmlIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;

                // When null is assigned, the aud session found earlier is kept.
                if (Sessions != null)
                {
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                }

                UpdateAudogramCurves();
            }
        }
        
        /// <summary>
        /// With Both selected every curve qualifies; otherwise only curves of the chosen ear.
        /// </summary>
        private bool DoesCurveQualify(AudiometryCurveData n) => n.Earside == m_earside || m_earside == Earside.Both;
        
    }
}
