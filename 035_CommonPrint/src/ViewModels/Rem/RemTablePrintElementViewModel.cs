/*
 * Print element that shows REM results as a data table instead of a graph. UpdateCurves narrows
 * the visible REM curves and merged targets to this element's ear side. It adds RECD curves from
 * each ear's Rem session and, when ShowMpo is on, MPO curves too. It passes all of these to
 * RemDataTableViewModel and stores the resulting containers in RemDataContainers. OnDropped
 * switches the test id to live speech map when the page it lands on already holds an LSM element.
 */
using Common.Data.Rem.Common;
using Common.Data.Rem.Recd;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.Print.ViewModels.Structure;
using Common.Print.Views.Rem;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Common.Print.ViewModels.Rem
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class RemTablePrintElementViewModel : RemDataPrintElementViewModel
    {
        private IList<RemDataContainer> m_remDataContainers = new List<RemDataContainer>();

        public RemTablePrintElementViewModel() : base(null)
        {
            Name = PrintModuleResources.REMDataTableHeader;
            m_testId = TestId.REAR;
        }

        public override double? DefaultHeight => 205;
        public override double? DefaultWidth => DefaultHalfPageWidth;

        public IList<RemDataContainer> RemDataContainers
        {
            get { return m_remDataContainers; }
            set { SetProperty(value, ref m_remDataContainers); }
        }

        /// <summary>
        /// For example, a gain curve type starts the level axis at -20 and any other type starts it
        /// at 20.
        /// </summary>
        protected override int DefaultLevelStart => RemCurveType.IsGain() ? -20 : 20;
        protected override bool IsGainCurveType => RemCurveType.IsGain();

        public override void OnDropped(PrintCellVM cellVm)
        {
            if (cellVm != null)
            {
                // If any element on the same page is an LSM-capable REM element, the table follows
                // it and uses live speech map data.
                if (cellVm.ParentPage.Cells.Any(c => (c.PrintElementVM is BaseRemPrintElementViewModel bvm) && bvm.IsLsm))
                {
                    TestId = TestId.LiveSpeechMap;
                    return;
                }
            }
            // A null cell, or a page without an LSM element, falls back to REAR.
            TestId = TestId.REAR;
        }

        public override bool Load(bool printing)
        {
            return base.Load(printing);
        }

        public override object Clone()
        {
            var c = new RemTablePrintElementViewModel();
            CloneTo(c);
            return c;
        }

        protected override Control CreateSettingsView()
        {
            return new RemResultDataPointsPrintSettingsView(this);
        }

        protected override void UpdateGraphView(bool force)
        {
            if (Content == null || force)
                Content = new RemResultDataPointsView(this);
        }

        protected override void UpdateCurves()
        {
            base.UpdateCurves();
            IList<IRemCurveViewModel> remCurves;
            IList<ITargetCurveViewModel> targets;
            // For Both or any other value, all curves and targets are kept unfiltered.
            if ((Earside == Earside.Left) || (Earside == Earside.Right))
            {
                remCurves = m_visibleRemCurves.Where(e => e.Earside == Earside).ToList();
                targets = m_mergedTargets.Where(e => e.Earside == Earside).ToList();
            }
            else
            {
                remCurves = m_visibleRemCurves;
                targets = m_mergedTargets;
            }

            // When the table already shows RECD, no extra RECD curves are added, and
            // CreateRecdCurves returns null when no ear has any.
            var recdCurves = TestId == TestId.RECD ? null : CreateRecdCurves();

            if (TestId != TestId.None)
            {
                if (ShowMpo == true)
                {
                    // MPO curves are requested for both ears whatever this element's ear side. The
                    // list is created only when needed, so recdCurves stays null when neither RECD
                    // nor MPO curves exist.
                    var curves = CreateMpoCurves(Earside.Both);
                    if (curves != null)
                    {
                        if (recdCurves == null)
                            recdCurves = new List<IRemCurveViewModel>();
                        recdCurves.AddRange(curves);
                    }
                }
            }

            // The last argument is true only for Both, which tells the table to cover both ears.
            var list = new RemDataTableViewModel(TestId, remCurves, targets, m_audiogramCurveViewModels, recdCurves,
                null, Earside == Earside.Both);

            RemDataContainers = list.RemDataContainers;
        }

        /// <summary>
        /// MPO curves are not built per ear here, because UpdateCurves adds them through
        /// CreateMpoCurves instead.
        /// </summary>
        protected override void UpdateMpoCurves(Earside earside)
        {
            // not support
        }

        private IList<IRemCurveViewModel> CreateRecdCurves()
        {
            // This stays null when no usable RECD curve is found, so callers get null and not an
            // empty list.
            IList<IRemCurveViewModel> list = null;
            // The loop walks Left to Right by their integer values, the same indexes the Sessions
            // setter uses to fill m_remSession.
            for (int i = (int)Earside.Left; i <= (int)Earside.Right; i++)
            {
                var earside = i.ToEarside();
                var data = m_remSession[i]?.FirstOrDefault(n => n.TestId == TestId.RECD);
                if (data == null) continue;
                // The RECD entry is treated as a sequence of curve data, and items that are not
                // RecdCurveData with HaveRecd set are skipped.
                if (data is System.Collections.IEnumerable sources)
                {
                    foreach (var item in sources)
                    {
                        if (item is RecdCurveData recdItem && recdItem.HaveRecd)
                        {
                            var rvm = CreateRemCurveViewModel(TestId.RECD, (BaseRemCurveData)item, earside, null);
                            if (rvm != null)
                            {
                                if (list == null)
                                    list = new List<IRemCurveViewModel>();
                                // The colour is cleared on each RECD curve before it goes into the
                                // table list.
                                rvm.Color = null;
                                list.Add(rvm);
                            }
                        }
                    }
                }
            }
            return list;
        }
    }
}
