/*
 * Lets the user pick one of a data set's audiogram curves and delete points from it. The curve
 * given to the constructor is selected first. Changing the ear, transducer or threshold type then
 * moves the selection to the first curve that matches all three. A deleted point is removed from
 * the selected curve itself, so the change lands in the data set the caller passed in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.Data.Aud.Audiometry;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Interfaces;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// Dialog to look through the test's audiogram curves and delete points from them. It opens on the
    /// curve given, else on the one of the selected ear, transducer and threshold type.
    /// </summary>
    public class AudiometryDataEditorViewModel : BaseDialogViewModel
    {
        private readonly AudiometryDataSet m_dataSet;
        private AudiometryCurveData m_selectedCurve;
        private Earside m_selectedEarside;
        private ITransducer m_selectedTransducer;
        private ThresholdType m_selectedThresholdType;
        private bool m_showHighFrequencies;

        public AudiometryDataEditorViewModel(AudiometryDataSet dataSet, AudiometryCurveData curve)
        {
            m_dataSet = dataSet;
            // The selection can be null. It then stays empty until ear, transducer or threshold
            // type changes and finds a match.
            m_selectedCurve = curve;
            m_title = Resources.DataEditor;
            m_icon = new EditIconLight();
            // Replaces the base dialog's buttons, so Close is the only one.
            m_buttons.Clear();
            m_buttons.Add(new DialogButton(ButtonType.Close));
            DeletePointCommand = new GenericManualCommand<AudiometryDataPoint>(DeletePoint);
        }

        /// <summary>
        /// Builds a new list on every read. A null data set gives an empty list rather than null.
        /// </summary>
        public IList<AudiometryCurveData> Curves => m_dataSet?.ToList() ?? new List<AudiometryCurveData>();

        public AudiometryCurveData SelectedCurve
        {
            get => m_selectedCurve;
            set => SetProperty(value, ref m_selectedCurve);
        }

        public Earside SelectedEarside
        {
            get => m_selectedEarside;
            // The ear is passed to SetProperty together with SelectMatchingCurve, so changing it
            // reruns the curve match.
            set => SetProperty(value, ref m_selectedEarside, SelectMatchingCurve);
        }

        public ITransducer SelectedTransducer
        {
            get => m_selectedTransducer;
            set => SetProperty(value, ref m_selectedTransducer, SelectMatchingCurve);
        }

        public ThresholdType SelectedThresholdType
        {
            get => m_selectedThresholdType;
            set => SetProperty(value, ref m_selectedThresholdType, SelectMatchingCurve);
        }

        /// <summary>Whether the frequencies above 8 kHz are offered.</summary>
        public bool ShowHighFrequencies
        {
            get => m_showHighFrequencies;
            set => SetProperty(value, ref m_showHighFrequencies);
        }

        public GenericManualCommand<AudiometryDataPoint> DeletePointCommand { get; }

        /// <summary>Without a curve given, the selection follows ear, transducer and threshold type.</summary>
        private void SelectMatchingCurve()
        {
            // A null transducer matches any transducer. For example, with the left ear, a
            // threshold type and no transducer, the first left curve of that type is chosen,
            // whatever its transducer.
            var match = Curves.FirstOrDefault(c => c.Earside == m_selectedEarside && c.ThresholdType == m_selectedThresholdType
                && (m_selectedTransducer == null || c.TransducerData?.Type == m_selectedTransducer.Type));
            // Without a match, the current curve stays selected instead of being cleared.
            if (match != null)
                SelectedCurve = match;
        }

        private void DeletePoint(AudiometryDataPoint point)
        {
            // The curve object stays the same, so SetProperty would not notify. Raising the change
            // by hand makes bound views redraw the curve without the point.
            if (point != null && m_selectedCurve != null && m_selectedCurve.Remove(point))
                OnPropertyChanged(nameof(SelectedCurve));
        }

        protected override FrameworkElement GenerateView()
        {
            // The view is only a host for this view model. How it looks depends on what WPF
            // resolves for that content.
            return new ContentControl { Content = this };
        }
    }
}
