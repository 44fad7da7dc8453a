using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Impedance;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Impedance.Tymp
{
    /// <summary>
    /// The tympanogram of one ear (or of both): the data view model's curves and overlays of that
    /// ear, drawn as compliance (ml) over pressure (daPa) on the scale the tymp settings choose.
    /// </summary>
    public class TympGraphViewModel : PropertyChangeHelper
    {
        /// <summary>The pressure range (daPa) shown unless a curve reaches beyond it</summary>
        public const double DefaultMinPressure = -400;
        public const double DefaultMaxPressure = 200;

        private Earside m_earside;

        public TympGraphViewModel(Earside earside, ITympDataViewModel dataViewModel, TympSettings tympSettings, bool isReadOnly)
        {
            m_earside = earside;
            DataViewModel = dataViewModel;
            TympSettings = tympSettings;
            IsReadOnly = isReadOnly;
            Curves = new FilteredObservableCollection<TympCurveViewModel>(dataViewModel.TympCurveViewModels, IsShown);
            OverlayCurves = new FilteredObservableCollection<TympCurveViewModel>(dataViewModel.OverlayCurveViewModels, IsShown);
        }

        public Earside Earside
        {
            get => m_earside;
            set
            {
                if (SetProperty(value, ref m_earside))
                {
                    Curves.Update();
                    OverlayCurves.Update();
                }
            }
        }

        public ITympDataViewModel DataViewModel { get; }

        public TympSettings TympSettings { get; }

        public bool IsReadOnly { get; }

        public bool IsPrinting { get; set; }

        public bool IsIcon { get; set; }

        /// <summary>The data view model's curves of this graph's ear</summary>
        public FilteredObservableCollection<TympCurveViewModel> Curves { get; }

        /// <summary>The data view model's overlay curves of this graph's ear</summary>
        public FilteredObservableCollection<TympCurveViewModel> OverlayCurves { get; }

        private IEnumerable<TympDataPoint> Points => OverlayCurves.Concat(Curves).Where(c => c.CurveData != null).SelectMany(c => c.CurveData);

        public double MinPressure => Points.Select(p => p.Pressure).Concat(new[] { DefaultMinPressure }).Min();

        public double MaxPressure => Points.Select(p => p.Pressure).Concat(new[] { DefaultMaxPressure }).Max();

        /// <summary>
        /// The top of the compliance axis: the scale factor's (S0_5 is 0.5 ml, S1 1 ml, ...); on Auto
        /// the highest compliance shown rounded up to the half ml, 0.5 ml at least.
        /// </summary>
        public double MaxCompliance
        {
            get
            {
                var scaleFactor = TympSettings?.ScaleFactor ?? TympScaleFactor.Auto;
                if (scaleFactor != TympScaleFactor.Auto)
                {
                    return (int)scaleFactor * 0.5;
                }

                double highest = Points.Select(p => p.Impedance).Concat(new[] { 0.5 }).Max();
                return Math.Ceiling(highest * 2) / 2;
            }
        }

        private bool IsShown(TympCurveViewModel curve) => m_earside.Includes(curve.Earside);
    }
}
