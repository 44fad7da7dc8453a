/*
 * Provides a printable tympanometry graph for one ear side, built from the impedance sessions it
 * is given. Load creates the graph view and fills the curve list. Later changes to the sessions or
 * to the ear side refresh that list. The graph view model is created once and reused, and its ear
 * side is reassigned on every update. Clone hands a new instance the same view objects and curve
 * view models instead of rebuilding them.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Impedance;
using Common.Data.Common;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Impedance.Tymp;
using Common.SelviTixUiElements.Module.Views.Impedance.Tymp;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Impedance
{
    /// <summary>
    /// With opt-in serialization, Json.NET writes only members marked for serialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintTympViewModel : PrintElementEarsideViewModel, ITympDataViewModel
    {
        public PrintTympViewModel()
        {
            // Sets the backing field directly, so a new element starts on the left ear.
            m_earside = Earside.Left;
            Name = PrintModuleResources.IMPTympGraphHeader;
            GroupId = PrintElementGroupId.Imp;
        }

        private TympGraphViewModel m_tympGraphViewModel;
        private readonly IObservableCollection<TympCurveViewModel> m_tympCurveViewModels = new AsyncObservableCollection<TympCurveViewModel>();
        private readonly IObservableCollection<TympCurveViewModel> m_overlayCurveViewModels = new ObservableCollection<TympCurveViewModel>();

        public override double? DefaultWidth
        {
            get { return 200; }
        }

        public override double? DefaultHeight
        {
            get { return 245; }
        }

        /// <summary>
        /// The graph view model is built lazily once; Content is rebuilt only when it is missing or
        /// force is true, so an ear side change keeps the existing view.
        /// </summary>
        private void UpdateGraphView(bool force = false)
        {
            if (m_tympGraphViewModel == null)
            {
                m_tympGraphViewModel = new TympGraphViewModel(m_earside, this, TympSettings, true)
                {
                    IsPrinting = true,
                    IsIcon = true
                };
            }

            //update even if it already exists since it isn't a 1 to 1 copy per earside
            m_tympGraphViewModel.Earside = m_earside;

            if ((Content == null) || force)
            {
                Content = new TympGraphView(m_tympGraphViewModel) {MinHeight = 100, MinWidth = 100};
            }
        }

        private ImpSettings ImpSettings
        {
            get
            {
                return SettingsManager.GetSetting<ImpSettings>();
            }
        }

        private TympSettings TympSettings
        {
            get
            {
                return ImpSettings.TympSettings;
            }
        }

        public override bool Load(bool printing)
        {
            base.Load(printing);
            // Forcing here wraps the graph view model in a fresh view on every load, even when
            // Content already exists.
            UpdateGraphView(true);
            UpdateTympCurves();

            if (!printing)
            {
                // A settings editor is attached only for on-screen use, not when printing.
                SettingsView = new PrintElementEarsideLeftRightSettingsView(this);
            }

            return true;
        }

        public IObservableCollection<TympCurveViewModel> TympCurveViewModels
        {
            get
            {
                return m_tympCurveViewModels;
            }
        }

        public IObservableCollection<TympCurveViewModel> OverlayCurveViewModels
        {
            get
            {
                return m_overlayCurveViewModels;
            }
        }

        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            get
            {
                return base.Sessions;
            }
            set
            {
                // Assigning sessions rebuilds the curves immediately, which Clone relies on.
                base.Sessions = value;
                UpdateTympCurves();
            }
        }

        protected override void OnEarsideChanged()
        {
            UpdateGraphView();
            UpdateTympCurves();
        }

        private void UpdateTympCurves()
        {
            // The list is cleared first, so null sessions leave it empty rather than stale.
            m_tympCurveViewModels.Clear();
            var tympSessions = Sessions?.Where(n => n.ModuleId == ModuleId.Impedance);

            if (tympSessions == null)
            {
                return;
            }

            foreach (var session in tympSessions)
            {
                // Only the first tymp data set for the current ear side is taken from each
                // session, and only if it is a TympDataSet; otherwise that session adds nothing.
                // For example, two impedance sessions, each holding a right-ear data set with
                // three entries, give six curves on the right side.
                if (session.Where(dataSet => dataSet.TestId == TestId.Tymp && dataSet.Session.Earside == Earside).FirstOrDefault() is TympDataSet tympDataSet)
                {
                    foreach (var dataSet in tympDataSet)
                    {
                        m_tympCurveViewModels.Add(new TympCurveViewModel(dataSet, session.Earside, null));
                    }
                }
            }
        }

        public override object Clone()
        {
            var clone = new PrintTympViewModel
            {
                Content = Content
            };

            clone.HasUnsavedData = HasUnsavedData;
            clone.Sessions = Sessions;
            clone.Client = Client;
            clone.User = User;
            clone.MinWidth = MinWidth;
            clone.MinHeight = MinHeight;
            clone.SettingsView = SettingsView;
            clone.View = View;
            clone.GroupId = GroupId;
            clone.Name = Name;
            clone.Earside = m_earside;
            // Overlay and curve view models are shared by reference with the original, not copied.
            // The same goes for Content, SettingsView and View. The original's curves replace the
            // ones the clone built from the sessions.
            clone.OverlayCurveViewModels.AddRange(OverlayCurveViewModels);
            // Clearing discards the curves the clone just built from the sessions, so only the
            // original's curves remain.
            clone.TympCurveViewModels.Clear();
            clone.TympCurveViewModels.AddRange(TympCurveViewModels);

            return clone;
        }
    }
}
