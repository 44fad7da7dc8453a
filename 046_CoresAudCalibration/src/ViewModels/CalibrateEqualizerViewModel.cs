using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Cores.AudCalibration.Views;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Interfaces;

#nullable enable

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// Dialog of the calibration wizard that adjusts an equalization point by point: the audiometer plays
    /// with the enabled points while they are edited and the equalizer response of the earside is shown.
    /// OK keeps the points, any other close restores those the dialog opened with. The open dialog is
    /// Current, whose audiometer the points' edits suspend.
    /// </summary>
    public class CalibrateEqualizerViewModel : BaseDialogViewModel
    {
        private readonly IEqualization m_equalization;
        private readonly EqPoint[]? m_savedPoints;
        private IList<Point>? m_response;
        private EqPointViewModel? m_selectedPoint;

        public CalibrateEqualizerViewModel(IAudiometer audiometer, IEqualization equalization, Earside earside)
        {
            Audiometer = audiometer;
            m_equalization = equalization;
            Earside = earside;
            m_savedPoints = equalization.EqualizationPoints?.Select(p => new EqPoint(p)).ToArray();
            foreach (var point in (m_savedPoints ?? new EqPoint[0]).OrderBy(p => p.Frequency))
                Add(new EqPointViewModel(point));
            AddPointCommand = new Command(() => Add(new EqPointViewModel(SelectedPoint)));
            RemovePointCommand = new Command(RemovePoint, () => SelectedPoint != null);
            m_title = Resources.Calibration;
            m_icon = new CalibrationIcon();
            m_buttons.Add(new DialogButton(ButtonType.OK));
            m_buttons.Add(new DialogButton(ButtonType.Cancel));
        }

        /// <summary>
        /// The open equalizer dialog; null when none is open.
        /// </summary>
        public static CalibrateEqualizerViewModel? Current { get; private set; }

        public IAudiometer Audiometer { get; }

        public Earside Earside { get; }

        public ObservableCollection<EqPointViewModel> Points { get; } = new ObservableCollection<EqPointViewModel>();

        public EqPointViewModel? SelectedPoint
        {
            get => m_selectedPoint;
            set => SetProperty(value, ref m_selectedPoint);
        }

        /// <summary>
        /// The filter shapes a point can take.
        /// </summary>
        public IList<Common.Interfaces.Core.RemHit.FilterType> Filters { get; } =
            System.Enum.GetValues(typeof(Common.Interfaces.Core.RemHit.FilterType)).Cast<Common.Interfaces.Core.RemHit.FilterType>().ToList();

        /// <summary>
        /// Gain [dB] over frequency [Hz] of the equalizer as the audiometer plays it.
        /// </summary>
        public IList<Point>? Response
        {
            get => m_response;
            private set => SetProperty(value, ref m_response);
        }

        public ICommand AddPointCommand { get; }

        public ICommand RemovePointCommand { get; }

        /// <summary>
        /// Hands the enabled points, by frequency, to the equalization, lets the audiometer play them and
        /// reads its response.
        /// </summary>
        public void UpdateResponse()
        {
            m_equalization.EqualizationPoints = Points.Where(p => !p.IsDisabled).OrderBy(p => p.Frequency).Select(p => new EqPoint(p)).ToArray();
            Audiometer.Update();
            IList<Point>? response = null;
            Response = Audiometer.GetEqualizerResponse(Earside, ref response) ? response : null;
        }

        protected override void Activate()
        {
            Current = this;
            UpdateResponse();
        }

        protected override void Deactivate()
        {
            if (!Result.IsOK())
            {
                m_equalization.EqualizationPoints = m_savedPoints;
                Audiometer.Update();
            }
            Current = null;
        }

        private void Add(EqPointViewModel point)
        {
            point.PropertyChanged += OnPointPropertyChanged;
            Points.Add(point);
            SelectedPoint = point;
            if (Current == this)
                UpdateResponse();
        }

        private void RemovePoint()
        {
            SelectedPoint!.PropertyChanged -= OnPointPropertyChanged;
            Points.Remove(SelectedPoint);
            SelectedPoint = Points.FirstOrDefault();
            UpdateResponse();
        }

        /// <summary>
        /// Edits inside an update scope are answered once, when the scope ends.
        /// </summary>
        private void OnPointPropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(EqPointViewModel.IsSelected) && !Audiometer.IsUpdateSuspended)
                UpdateResponse();
        }

        protected override FrameworkElement GenerateView() => new CalibrateEqualizerView(this);
    }
}
