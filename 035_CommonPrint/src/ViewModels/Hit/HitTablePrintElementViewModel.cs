/*
 * Prints Hit measurement results as a data table by reusing the REM table model. After the base
 * class refreshes its curves, UpdateCurves narrows the visible curves and targets to the selected
 * ear and can add MPO curves. It then wraps every hit curve in a private adapter that exposes it
 * through the REM curve interface and publishes the resulting table containers for the view. The
 * nested adapter maps frequencies and levels onto the base curve's X and Y arrays and carries the
 * measurement level as the REM signal level.
 */
using Common.Data.Hit.Common;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Hit.FrequencyResponse;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.Print.ViewModels.Structure;
using Common.Print.Views.Hit;
using Control = System.Windows.Controls.Control;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IHitCurveViewModel = Common.SelviTixUiElements.Module.ViewModels.Hit.IHitCurveViewModel;


namespace Common.Print.ViewModels.Hit
{
    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public class HitTablePrintElementViewModel : HitDataPrintElementViewModel, IHitDataViewModel
    {
        /// <summary>
        /// Filled from the table model built in UpdateCurves and bound by the table view.
        /// </summary>
        private IList<RemDataContainer> m_hitDataContainers = new List<RemDataContainer>();
        public HitTablePrintElementViewModel()
        {
            Name = PrintModuleResources.HITDataTableHeader;
            // Sets the test id that the base class uses for this element.
            m_testId = TestId.Hit;
        }

        public override double? DefaultHeight => 205;

        public override double? DefaultWidth => DefaultHalfPageWidth;

        public IList<RemDataContainer> RemDataContainers
        {
            get => m_hitDataContainers;
            set => SetProperty(value, ref m_hitDataContainers, nameof(RemDataContainers));
        }

        /// <summary>
        /// Gain curves start the level axis at -20, and other curve types start it at 20.
        /// </summary>
        protected override int DefaultLevelStart => CurveType.IsGain() ? -20 : 20;
        protected override bool IsGainCurveType => CurveType.IsGain();
        /// <summary>
        /// Copies state into a fresh instance through CloneTo, so the copy keeps this subclass
        /// type.
        /// </summary>
        public override object Clone()
        {
            var hitData = new HitTablePrintElementViewModel();
            CloneTo(hitData);
            return hitData;
        }

        public override bool Load(bool printing)
        {
            return base.Load(printing);
        }

        public override void OnDropped(PrintCellVM cellVm)
        {
            // A dropped element always shows plain Hit data, whatever TestId held before.
            TestId = TestId.Hit;
        }
        protected override Control CreateSettingsView()
        {
            return new HitResultDataPointsPrintSettingsView(this);
        }

        protected override void UpdateCurves()
        {
            // The base call runs first, and the lists filtered below are read after it.
            base.UpdateCurves();

            IList<IHitCurveViewModel> visibleHitCurves = new List<IHitCurveViewModel>();
            IList<ITargetCurveViewModel> targets = new List<ITargetCurveViewModel>();
            IList<IHitCurveViewModel> curvesEx = new List<IHitCurveViewModel>();
            // A single ear keeps only the matching curves and targets; any other Earside value,
            // such as Both, keeps them all.
            switch (Earside)
            {
                case Earside.Left:
                case Earside.Right:
                    visibleHitCurves = m_visibleHitCurves.Where(e => e.Earside == Earside).ToList();
                    targets = m_mergedTargets.Where(e => e.Earside == Earside).ToList();
                    break;
                default:
                    visibleHitCurves = m_visibleHitCurves;
                    targets = m_mergedTargets;
                    break;
            }

            if (ShowMpo)
            {
                // MPO curves go into the extra list passed separately to the table model, not
                // among the visible curves.
                var mpoCurves = CreateMpoCurves(Earside);
                if (mpoCurves != null)
                {
                    curvesEx ??= new List<IHitCurveViewModel>();
                    curvesEx.AddRange(mpoCurves);
                }
            }

            RemDataTableViewModel model = CreateDataTableViewModel(visibleHitCurves, targets, TestId,
                m_audiogramCurveViewModels, curvesEx);
            // The setter raises a change notification, so the bound table view refreshes.
            RemDataContainers = model.RemDataContainers;
        }

        protected override void UpdateTableView()
        {
            // Builds a new view on each call, and the view binds to this element.
            Content = new HitResultDataPointsView(this);
        }

        /// <summary>
        /// Creates a DataTableViewModel for a TestId so the view model can be set for a PrintElementViewModel.
        /// </summary>
        private RemDataTableViewModel CreateDataTableViewModel(IList<IHitCurveViewModel> visibleHitCurves,
            IList<ITargetCurveViewModel> targets, TestId testId,
            ObservableCollection<AudiogramCurveViewModel> audiogram,
            IList<IHitCurveViewModel> curvesEx)
        {
            // Each hit curve is wrapped so the REM table model can read it. Curve data that is not
            // HitProbeCurveData is passed as null, and each view model is cast to
            // HitCurveViewModel to get its CurveType.
            IList<IRemCurveViewModel> curves2 = visibleHitCurves.Select(v => (IRemCurveViewModel)new HitToRemTranslation(v.CurveData as HitProbeCurveData, testId,
                ((HitCurveViewModel)v).CurveType, v.Earside, v.Interpolation, v.SmoothIndex)).ToList();

            IList<IRemCurveViewModel> curvesEx2 = curvesEx.Select(v =>
                (IRemCurveViewModel)new HitToRemTranslation(v.CurveData as HitProbeCurveData, testId,
                    ((HitCurveViewModel)v).CurveType, v.Earside, v.Interpolation, v.SmoothIndex)).ToList();


            // Per-curve comments are only shown when both ears are printed together.
            return new RemDataTableViewModel(testId, curves2, targets, audiogram, curvesEx2,
                showComments: Earside == Earside.Both);
        }
        /// <summary>
        /// Presents a hit frequency curve through the REM curve interface by reusing the base
        /// class's X and Y arrays as frequencies and levels.
        /// </summary>
        private class HitToRemTranslation : FrequencyCurveViewModel, IRemCurveViewModel
        {
            private readonly BaseRemCurveData m_baseRemTranslation;

            public HitToRemTranslation(HitProbeCurveData hitDataCurve, TestId testId,
                HitCurveType curveType, Earside earside,
                InterpolationMethod interpolate = InterpolationMethod.Akima,
                int smoothIndex = 0) :
                base(hitDataCurve, testId, curveType, earside, interpolate, smoothIndex)
            {
                // The REM data wrapper copies only the signal level, read once at construction;
                // the SignalLevel property below reads the current value instead.
                m_baseRemTranslation = new BaseRemCurveData
                {
                    Conditions = new RemCurveConditions
                    {
                        SignalLevel = HitCurveData.Conditions.Level
                    }
                };
            }

            public BaseRemCurveData BaseRemCurveData => m_baseRemTranslation;

            public ProbePoint[] DataPoints { get; }
            public RangePoint[] Range { get; }

            public double[] Frequencies => X;

            public bool IsBins { get; set; }

            public bool IsDashed { get; }

            public double[] Levels => Y;

            public string Name { get; }

            public bool ShowDots { get; set; }

            public double? SignalLevel => HitCurveData.Conditions.Level;
            /// <summary>
            /// A curve whose comment equals the experienced-peak name is labelled with the
            /// localized peak-output test name, in short form when shortFormat is set. Other curves
            /// use their Description.
            /// </summary>
            public string ToDescription(bool shortFormat = false)
            {
                if (Comment == FittingCurveType.Experiencedpeak.ToString())
                    return EnumLocalizationConverter.Convert(TestId.HitPeakOutput, shortFormat ? "short" : null);
                return Description;
            }
        }
    }
}
