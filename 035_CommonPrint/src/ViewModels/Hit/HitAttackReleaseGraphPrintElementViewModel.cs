/*
 * Builds a printable attack/release graph with a legend from the Hit sessions of the left and
 * right ear. Setting Sessions picks one Hit session per ear into a two-slot array. UpdateCurves
 * then takes each included ear's attack/release data set, turns every curve into an attack curve
 * view model, fits the graph's Y start and range to the points, and adds one legend line per
 * curve. Load must run first, because it supplies the settings and the Content that UpdateCurves
 * needs. A change of ear re-syncs the shared graph view model before the curves are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Config.TestSettings.Hit;
using Common.Data.Hit.AttackRelease;
using Common.Data.Hit.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Hit.AttackRelease;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Hit;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using ArCurveType = Common.SelviTixUiElements.Module.ViewModels.Hit.AttackRelease.ArCurveType;
using Control = System.Windows.Controls.Control;

namespace Common.Print.ViewModels.Hit
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HitAttackReleaseGraphPrintElementViewModel : PrintElementEarsideViewModel,
        IAttackReleaseDataViewModel
    {
        /// <summary>
        /// Default size reported through DefaultWidth and DefaultHeight.
        /// </summary>
        public const double HitDefaultWidth = 400;
        public const double HitDefaultHeight = 405;

        private ObservableCollection<LegendItemViewModel> m_hitPrintGraphLegendViewModels;

        /// <summary>
        /// Only data sets with this test id are drawn, and UpdateCurves takes the first match in
        /// each ear's session.
        /// </summary>
        private readonly TestId m_testId = TestId.AttackRelease;

        /// <summary>
        /// Slot 0 holds the left-ear Hit session and slot 1 the right-ear one; UpdateCurves reads
        /// them by the same index it maps to an ear with ToEarside.
        /// </summary>
        private readonly ISession[] m_hitSession = new ISession[2];

        /// <summary>
        /// Reset at the start of every curve rebuild, so each rebuild starts from the same pool
        /// state.
        /// </summary>
        private readonly ColorPool m_colorPool = new ColorPool(2);

        private readonly IObservableCollection<AttackReleaseCurveViewModel> m_hitCurveViewModels =
            new ObservableCollection<AttackReleaseCurveViewModel>();

        public HitAttackReleaseGraphPrintElementViewModel()
        {
            Name = PrintModuleResources.HITAttackReleaseGraphHeader;
            GroupId = PrintElementGroupId.Hit;
            StatusText = Name;
        }

        public override double? DefaultWidth => HitDefaultWidth;

        public override double? DefaultHeight => HitDefaultHeight;

        public override bool Load(bool printing)
        {
            base.Load(printing);

            // The settings must be set before UpdateCurves, which does nothing while HitSettings
            // is null.
            HitSettings = SettingsManager.GetSetting<HitSettings>();
            HitPrintGraphLegendViewModels = new ObservableCollection<LegendItemViewModel>();
            // Forcing builds fresh Content even if an earlier load left one, and UpdateCurves
            // needs Content to be non-null.
            UpdateGraphView(true);
            UpdateCurves();

            if (Content is not null)
            {
                // The settings view is only created for on-screen editing, not while printing.
                if (!printing)
                    SettingsView = new PrintElementEarsideLeftRightSettingsView(this);
                return true;
            }

            return false;
        }

        public IObservableCollection<AttackReleaseCurveViewModel> AttackReleaseCurveViewModels => m_hitCurveViewModels;

        /// <summary>
        /// Content is kept; only the graph's ear and the curve list are refreshed.
        /// </summary>
        protected override void OnEarsideChanged()
        {
            UpdateGraphView();
            UpdateCurves();
        }

        private void UpdateGraphView(bool force = false)
        {
            // The graph view model is created once and reused, and later calls only sync its
            // Earside.
            GraphViewModel ??= new AttackReleaseGraphViewModel(Earside, this, true)
            {
                IsPrinting = true
            };
            GraphViewModel.Earside = Earside;
            if (Content is null || force)
                Content = new PrintHitAttackReleaseGraphLegendView(this);
        }

        public HitSettings HitSettings { get; private set; }

        private void UpdateCurves()
        {
            // Before Load, Sessions can be set but nothing is built; Load calls this again once
            // Content and HitSettings exist.
            if (Content is null || HitSettings is null)
                return;
            // Curves, color pool and legend are all rebuilt from scratch, so repeated calls don't
            // duplicate entries.
            m_hitCurveViewModels.Clear();
            m_colorPool.Reset();
            HitPrintGraphLegendViewModels.Clear();

            for (int n = 0; n < 2; n++)
            {
                // n is 0 for left and 1 for right, matching the m_hitSession slots; sides not
                // included in Earside are skipped.
                if (Earside.Includes(n))
                {
                    var n1 = n;
                    var ear = EarsideExtensions.ToEarside(n1);
                    // Only the first attack/release data set is used; a missing session or a set
                    // of another type gives null and adds nothing.
                    var hitDataSet = m_hitSession[n1]?.FirstOrDefault(n => n.TestId == m_testId) as HitDataSet;
                    if (hitDataSet is not null)
                    {
                        foreach (var curve in hitDataSet)
                        {
                            var arcurve = (AttackReleaseCurveData)curve;
                            // Every curve is shown as its attack part.
                            m_hitCurveViewModels.Add(
                                new AttackReleaseCurveViewModel(arcurve, ear, ArCurveType.Attack));
                        }
                    }
                }
            }

            if (m_hitCurveViewModels.Count > 0)
            {
                // Curves with no attack points count as 0 for both extremes, which can pull the
                // axis range toward 0.
                var maxY = m_hitCurveViewModels.Max(n =>
                    n.AttackPoints is not null && n.AttackPoints.Count > 0 ? n.AttackPoints.Max(m => m.Y) : 0d);
                var minY = m_hitCurveViewModels.Min(n =>
                    n.AttackPoints is not null && n.AttackPoints.Count > 0 ? n.AttackPoints.Min(m => m.Y) : 0d);
                // Example: minY 42 and maxY 87 give StartY 4*10-10 = 30 and RangeY 90-30+10 = 70.
                // With maxY 55 the result would be 40, so it is raised to the 60 minimum.
                // Math.Round rounds halves to even, so 4.5 becomes 4.
                GraphViewModel.StartY = (int) (Math.Round(minY / 10d) * 10 - 10);
                GraphViewModel.RangeY = (int) Math.Max(60, Math.Round(maxY / 10d) * 10 - GraphViewModel.StartY + 10);
            }

            foreach (var vm in m_hitCurveViewModels)
            {
                // One legend line per curve, in curve order.
                HitPrintGraphLegendViewModels.Add(CreateLegendLine(vm));
            }
        }

        public LegendItemViewModel CreateLegendLine(IHitCurveViewModel hitCurveViewModel)
        {
            // Color is read through .Value, so the curve must carry a color.
            return new LegendItemViewModel(hitCurveViewModel)
            {
                Description = hitCurveViewModel.Description,
                LineColor = hitCurveViewModel.Color.Value,
                Comment = hitCurveViewModel.Comment
            };
        }

        /// <summary>
        /// Sessions to display in the print element
        /// </summary>
        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                // The base stores the list first. Each slot then gets the first Hit session for
                // its ear, or null if there is none.
                base.Sessions = value;
                if (Sessions is not null)
                {
                    m_hitSession[0] = Sessions.FirstOrDefault(n =>
                        n.ModuleId == ModuleId.Hit && n.Earside == Earside.Left);
                    m_hitSession[1] = Sessions.FirstOrDefault(n =>
                        n.ModuleId == ModuleId.Hit && n.Earside == Earside.Right);
                }

                UpdateCurves();
            }
        }

        public ObservableCollection<LegendItemViewModel> HitPrintGraphLegendViewModels
        {
            get => m_hitPrintGraphLegendViewModels;
            // SetProperty raises the change notification, so bound legend views pick up the
            // collection that Load creates.
            set => SetProperty(value, ref m_hitPrintGraphLegendViewModels, nameof(HitPrintGraphLegendViewModels));
        }

        [CloneIgnore]
        public AttackReleaseGraphViewModel GraphViewModel { get; private set; }
    }
}
