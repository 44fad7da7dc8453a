/*
 * Abstract base for REM print elements that draw curves with a legend. Load makes sure a legend
 * collection exists and builds a settings view only when the element is not printing. UpdateLegend
 * rebuilds the legend from the visible REM curves and from the merged targets for this element's
 * ear side. Setting Sessions stores the list in the base, then picks the first Aud session and the
 * first Rem session for each ear into m_remSession. It then calls UpdateCurves so the curve state
 * follows the new sessions.
 */
using Common.Data.Rem.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.Print.Views.Rem;
using Common.Config.TestSettings.Rem;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Common.Print.ViewModels.Rem
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseRemPrintElementViewModel : RemDataPrintElementViewModel
    {
        protected ObservableCollection<LegendItemViewModel> m_legendLines;

        public BaseRemPrintElementViewModel(bool? supportLsm = null)
            : base(supportLsm)
        {

        }

        public override double? DefaultWidth => DefaultHalfPageWidth;
        public override double? DefaultHeight => 540;

        public override bool Load(bool printing)
        {
            // The base result is ignored, so this method returns true in every case.
            base.Load(printing);

            if (LegendLines == null)
                LegendLines = new ObservableCollection<LegendItemViewModel>();

            // The settings view is built once and only when not printing, so during a print it can
            // stay null.
            if (!printing && SettingsView == null)
                SettingsView = CreateSettingsView();
            return true;
        }

        public ObservableCollection<LegendItemViewModel> LegendLines
        {
            get { return m_legendLines; }
            set { SetProperty(value, ref m_legendLines); }
        }

        protected override void UpdateLegend(bool force)
        {
            if (LegendLines == null)
                LegendLines = new ObservableCollection<LegendItemViewModel>();
            // The legend is cleared and filled again on each call, and the force flag is not used
            // here.
            LegendLines.Clear();
            foreach (var rem in m_visibleRemCurves)
                LegendLines.Add(new RemLegendItemViewModel(rem));

            // All targets for this ear side go into one legend item, and that item is still added
            // when no target matches.
            if (m_mergedTargets != null)
                LegendLines.Add(new TargetLegendItemViewModel(m_mergedTargets.Where(t => t.Earside == Earside).ToList()));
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
                base.Sessions = value;
                if (Sessions != null)
                {
                    // Each ear's slot is indexed by (int)Earside. A slot becomes null when no
                    // matching session exists, which replaces any earlier value.
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                    m_remSession[(int)Earside.Left] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Rem && n.Earside == Earside.Left);
                    m_remSession[(int)Earside.Right] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Rem && n.Earside == Earside.Right);
                }
                // UpdateCurves runs even when the new value is null, so the curves are rebuilt
                // from whatever session state is left.
                UpdateCurves();
            }
        }
    }
}
