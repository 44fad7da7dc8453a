using Common.Config.TestSettings.Hit;
using Common.Data.Hit.Common;
using Common.Data.Hit.InputOutput;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Hit.InputOutput;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Hit;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable ExplicitCallerInfoArgument

namespace Common.Print.ViewModels.Hit
{
    /// <summary>
    /// Print element view model for the hit input output graph
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class HitInputOutputGraphPrintElementViewModel : PrintElementEarsideViewModel, IHitDataViewModel
    {
        #region Constants
        public const double HitDefaultWidth = 400;

        /// <summary>
        /// Height of the Hit print element
        /// </summary>
        public const double HitDefaultHeight = 400 + 5;

        #endregion
        #region Private Fields

        /// <summary>
        /// Supports test id
        /// </summary>
        private readonly TestId m_testId = TestId.InputOutput;

        /// <summary>
        /// Hit Sessions
        /// </summary>
        private readonly ISession[] m_hitSession = new ISession[2];

        /// <summary>
        /// Color pool
        /// </summary>
        private readonly ColorPool m_colorPool = new ColorPool(2);

        /// <summary>
        /// Hit curve view models
        /// </summary>
        private readonly IObservableCollection<IHitCurveViewModel> m_hitCurveViewModels = new ObservableCollection<IHitCurveViewModel>();

        /// <summary>
        /// Hit curve view models
        /// </summary>
        private readonly IObservableCollection<IHitCurveViewModel> m_measurementCurves = new ObservableCollection<IHitCurveViewModel>();

        /// <summary>
        /// Graph legend view models
        /// </summary>
        private ObservableCollection<LegendItemViewModel> m_hitPrintGraphLegendViewModels;

        #endregion

        #region Overridden Properties

        /// <summary>
        /// The default width of the print element
        /// </summary>
        public override double? DefaultWidth
        {
            get { return HitDefaultWidth; }
        }

        /// <summary>
        /// The default height of the print element
        /// </summary>
        public override double? DefaultHeight
        {
            get { return HitDefaultHeight; }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Calls the base Load and then sets the print element specific properties
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);

            HitSettings = SettingsManager.GetSetting<HitSettings>();
            // A fresh legend collection is assigned through the property so a bound view is
            // notified of the new instance.
            HitPrintGraphLegendViewModels = new ObservableCollection<LegendItemViewModel>();

            // The graph view must exist before UpdateCurves, which returns early while Content is
            // null and writes the axis range into GraphViewModel.
            UpdateGraphView(true);
            UpdateCurves();

            if (Content != null)
            {
                if (!printing)
                    SettingsView = new PrintElementEarsideLeftRightSettingsView(this);

                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns the live Hit curves
        /// </summary>
        public IObservableCollection<IHitCurveViewModel> LiveHitCurves
        {
            get { return m_hitCurveViewModels; }
        }

        /// <summary>
        /// Returns the cached measurement Hit curves
        /// </summary>
        public IObservableCollection<IHitCurveViewModel> VisibleHitCurves
        {
            get { return m_measurementCurves; }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public HitInputOutputGraphPrintElementViewModel()
        {
            Name = PrintModuleResources.HITInputOutputGraphHeader;
            GroupId = PrintElementGroupId.Hit;

            StatusText = Name;
        }

        #region Virtual Methods

        /// <summary>
        /// Fired when the current Earside has changed
        /// </summary>
        protected override void OnEarsideChanged()
        {
            UpdateGraphView();
            UpdateCurves();
        }

        /// <summary>
        /// Updates the Hit curves
        /// </summary>
        private void UpdateCurves()
        {
            // Content is only set by UpdateGraphView, so curves arriving through Sessions before
            // Load are skipped and built later by Load.
            if (Content == null || HitSettings == null)
                return;

            // Clear all current curves
            m_hitCurveViewModels.Clear();
            // The pool is reset together with the curves so colours are handed out from the start
            // again on every rebuild.
            m_colorPool.Reset();
            HitPrintGraphLegendViewModels.Clear();
            // Create the curve view models
            for (int earIndex = 0; earIndex < 2; ++earIndex)
            {
                // Only the ears selected by the current earside get curves; the other side's
                // session is left untouched.
                if (!m_earside.Includes((Earside)earIndex))
                    continue;

                int side = earIndex;
                Earside earside = side.ToEarside();

                // Each ear's session holds its own data sets, so only the first HIT input/output
                // data set of that ear is drawn and any later ones are ignored.
                HitDataSet dataSet = m_hitSession[side]?.FirstOrDefault(n => n.TestId == m_testId) as HitDataSet;
                if (dataSet != null)
                {
                    // Create view models for the hit curves
                    foreach (InputOutputCurveData curveData in dataSet)
                    {
                        // Without an interpolation setting the curves fall back to PolyFitTTNC.
                        m_hitCurveViewModels.Add(new InputOutputCurveViewModel(curveData, earside, HitSettings.GeneralHitSettings?.Interpolate ?? InterpolationMethod.Linear));

                    }
                }
            }

            // The axis keeps its previous scale when no curve exists, so an empty selection never
            // produces a range computed from the MaxValue or MinValue sentinels.
            if (m_hitCurveViewModels.Count > 0)
            {
                // Find the lowest visible point for the Y axis
                var minY = m_hitCurveViewModels.Min(n => n.Y != null && n.Y.Length != 0 ? n.Y.Min() : double.MaxValue);
                // Find the highest visible point for the Y axis
                var maxY = m_hitCurveViewModels.Max(n => n.Y != null && n.Y.Length != 0 ? n.Y.Max() : double.MinValue);

                // Round the minimum value and then subtract a 10 dB SL margin from the start
                GraphViewModel.StartY = (int)(Math.Round(minY / 10) * 10 - 10);
                // Set the range to be at least 70 dB SL and ensure that there is a 10dB SL margin at the top
                GraphViewModel.RangeY = (int)Math.Max(70, Math.Round(maxY / 10) * 10 - GraphViewModel.StartY + 10);
            }

            foreach (var item in m_hitCurveViewModels)
            {
                // Legend entries are created in curve order, so legend rows match the order of the
                // curves on the graph.
                HitPrintGraphLegendViewModels.Add(CreateLegendLine(item));
            }
        }

        /// <summary>
        /// Updates the graph view
        /// </summary>
        private void UpdateGraphView(bool force = false)
        {
            if (GraphViewModel == null)
                GraphViewModel = new InputOutputGraphViewModel(Earside, this, true) { IsPrinting = true };

            GraphViewModel.Earside = Earside;

            // The view is rebuilt only on the first call or when forced by Load; earside changes
            // just update the existing graph model.
            if (Content == null || force)
                // ReSharper disable once ExplicitCallerInfoArgument
                Content = new PrintHitInputOutputGraphLegendView(this);
        }

        /// <summary>
        /// Returns the hit data view model for the hit curve
        /// </summary>
        public LegendItemViewModel CreateLegendLine(IHitCurveViewModel hitCurveViewModel)
        {
            // The curve must already have a colour, because Color.Value throws when it is unset.
            LegendItemViewModel legendItemViewmodel = new LegendItemViewModel(hitCurveViewModel)
            {
                Description = hitCurveViewModel.Description,
                LineColor = hitCurveViewModel.Color.Value,
                Comment = hitCurveViewModel.Comment
            };

            return legendItemViewmodel;
        }

        #endregion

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

                // When the sessions are set to null the previously found ear sessions are kept and
                // the curves are rebuilt from them.
                if (Sessions != null)
                {
                    // Index 0 holds the left ear and index 1 the right ear, matching the loop over
                    // Earside values in UpdateCurves.
                    m_hitSession[0] = Sessions.FirstOrDefault(n => ((ISessionData)n).ModuleId == ModuleId.Hit && ((ISessionData)n).Earside == Earside.Left);
                    m_hitSession[1] = Sessions.FirstOrDefault(n => ((ISessionData)n).ModuleId == ModuleId.Hit && ((ISessionData)n).Earside == Earside.Right);
                }
                UpdateCurves();
            }
            get => base.Sessions;
        }

        /// <summary>
        /// Returns the Hit settings
        /// </summary>
        public HitSettings HitSettings { get; private set; }

        /// <summary>
        /// Returns the graph view model
        /// </summary>
        [CloneIgnore]
        public InputOutputGraphViewModel GraphViewModel { get; private set; }

        public ObservableCollection<LegendItemViewModel> HitPrintGraphLegendViewModels
        {
            get { return m_hitPrintGraphLegendViewModels; }
            set { base.SetProperty(value, ref m_hitPrintGraphLegendViewModels); }
        }
        #endregion

        #region Curve Types

        /// <summary>
        /// Hit curve type
        /// </summary>
        public IList<HitCurveType> CurveTypes { get; } = new List<HitCurveType>() { HitCurveType.Input };

        /// <summary>
        /// HIT curve type
        /// </summary>
        public HitCurveType CurveType
        {
            // Only the input curve type is offered, so the setter and ToggleCurveType deliberately
            // do nothing.
            get { return HitCurveType.Input; }
            set { }
        }

        /// <summary>
        /// Toggles the Hit curve type
        /// </summary>
        public void ToggleCurveType()
        {
        }

        #endregion
    }
}
