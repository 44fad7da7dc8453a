/*
 * Supplies the printable tone decay table. Load creates a PrintToneDecayTableView, gathers every
 * tone decay curve with data from the aud session, and hands an array copy of them to a
 * ToneDecayTableViewModel kept by this element. Assigning Sessions picks the first aud-module
 * session and repeats the gathering, but that step is skipped until Load has set Content.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.ToneDecay;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.ToneDecay;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.ToneDecay;
using Common.Print.Views.Standard;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Aud.ToneDecay
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintToneDecayTableViewModel : PrintElementEarsideViewModel
    {
        private ToneDecayTableViewModel m_tableViewModel;

        private ISession m_audSession;

        private readonly List<ToneDecayCurveData> m_toneDecayCurves = new List<ToneDecayCurveData>();

        public PrintToneDecayTableViewModel()
        {
            Name = Localization.Properties.PrintModuleResources.AUDToneDecay;
            GroupId = Data.Enums.PrintElementGroupId.Aud;
            StatusText = Name;
            HasFontSize = true;
        }

        public override double? DefaultHeight => 275;

        public override double? DefaultWidth => DefaultHalfPageWidth;

        /// <summary>
        /// Created on first access and then kept for as long as the element exists.
        /// </summary>
        public ToneDecayTableViewModel TableViewModel => m_tableViewModel ?? (m_tableViewModel = new ToneDecayTableViewModel());

        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;

                if (Sessions != null)
                {
                    // When null is assigned, the aud session found earlier is kept.
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                }

                UpdateToneDecayCurves();
            }
        }

        public List<ToneDecayCurveData> ToneDecayCurveData => m_toneDecayCurves;

        public override bool Load(bool printing)
        {
            base.Load(printing);

            UpdateTableView();

            UpdateToneDecayCurves();

            // False is returned only when no content view is set, and an empty settings view is
            // added only when not printing.
            if (Content != null)
            {
                if (!printing)
                {
                    SettingsView = new EmptyElementSettingsView();
                }

                return true;
            }

            return false;
        }

        private void UpdateTableView()
        {
            Content = new PrintToneDecayTableView(this);
        }

        private void UpdateToneDecayCurves()
        {
            // Before Load sets Content, or while there is no aud session, the update is skipped
            // and the curve list keeps its previous contents.
            if (Content == null || m_audSession == null)
            {
                return;
            }
            
            m_toneDecayCurves.Clear();

            // Only the first tone decay data set is read, and curves whose HasData is false are
            // left out.
            if (m_audSession.FirstOrDefault(n => n.TestId == TestId.ToneDecay) is ToneDecayDataSet toneDecayDataSet)
            {
                foreach (var toneDecay in toneDecayDataSet)
                {
                    if(toneDecay.HasData)
                    {
                      m_toneDecayCurves.Add(toneDecay);  
                    }
                }
            }

            UpdateToneDecayTable();
        }

        private void UpdateToneDecayTable()
        {
            // When no curve has data the table is emptied so it does not keep what it showed
            // before.
            if (!m_toneDecayCurves.Any())
            {
                TableViewModel.ToneDecayCurveData = m_toneDecayCurves.ToArray();
                return;
            }

            // ToArray hands over a copy, so clearing m_toneDecayCurves on the next update does not
            // change what the table holds.
            TableViewModel.ToneDecayCurveData = m_toneDecayCurves.ToArray();
        }
    }
}
