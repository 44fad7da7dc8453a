/*
 * Provides the printable ABLB legend element, half a page wide and of fixed height. Load reads the
 * aud settings, builds a PrintAblbLegendView around this instance and then calls UpdateAblbCurves.
 * Assigning Sessions picks out the first aud-module session and calls UpdateAblbCurves again, so
 * the curves reflect whichever of the two happens last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Ablb;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Ablb;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.Ablb;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Aud.Ablb
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class PrintAblbLegendViewModel : PrintElementEarsideViewModel, IAblbDataViewModel
    {
        private AudSettings m_audSettings;

        private ISession m_audSession;

        private AblbCurveData m_ablbDataCurve;

        public PrintAblbLegendViewModel()
        {
            // The localized header is used both as the element name and as its status text.
            Name = Localization.Properties.PrintModuleResources.ABLBLegendHeader;
            GroupId = Data.Enums.PrintElementGroupId.Aud;
            StatusText = Name;
        }

        public override double? DefaultWidth => DefaultHalfPageWidth;

        public override double? DefaultHeight => 430;

        public override bool Load(bool printing)
        {
            base.Load(printing);

            // Read before the view is created, so AudSettings already holds a value when the view
            // receives this instance.
            m_audSettings = SettingsManager.GetSetting<AudSettings>();

            UpdateLegendView();

            UpdateAblbCurves();


            // A settings panel is attached only outside printing, and the legend offers no
            // options, so it is an empty settings view.
            if (Content != null && !printing)
            {
                SettingsView = new EmptyElementSettingsView();
            }

            return true;
        }

        private void UpdateLegendView()
        {
            Content = new PrintAblbLegendView(this);
        }

        public AblbCurveData AblbCurveData
        {
            get => m_ablbDataCurve;
            set => SetProperty(value, ref m_ablbDataCurve);
        }

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => null;

        public AudSettings AudSettings => m_audSettings;
        
        [CloneIgnore]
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

                UpdateAblbCurves();
            }
        }
        
    }
}
