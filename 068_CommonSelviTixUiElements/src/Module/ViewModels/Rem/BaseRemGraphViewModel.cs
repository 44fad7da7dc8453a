using System.Windows;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// The graph of one ear (or of both) of a REM test: the data view model whose curves it
    /// draws, the units and range of its axes, and the points the user sets or deletes on it,
    /// handed to the test that edits its curve.
    /// </summary>
    public class BaseRemGraphViewModel : PropertyChangeHelper
    {
        private Earside m_earside;
        private RemSettings m_remSettings;
        private RemCurveType m_curveTypeUnits = RemCurveType.Output;
        private double m_startY;
        private double m_rangeY = 100;
        private int m_maxFrequency = 8000;

        public BaseRemGraphViewModel(Earside earside, IRemDataViewModel dataViewModel, IEarsideController earsideController,
                                     IRemDataEdit dataEdit, RemSettings remSettings, AudSettings audSettings = null, bool isPrinting = false)
        {
            m_earside = earside;
            DataViewModel = dataViewModel;
            EarsideController = earsideController;
            DataEdit = dataEdit;
            m_remSettings = remSettings;
            AudSettings = audSettings;
            IsPrinting = isPrinting;
        }

        public Earside Earside
        {
            get => m_earside;
            set => SetProperty(value, ref m_earside);
        }

        public IRemDataViewModel DataViewModel { get; }

        public IEarsideController EarsideController { get; }

        /// <summary>The test that takes the points set on the graph; null for a read-only graph.</summary>
        public IRemDataEdit DataEdit { get; }

        public RemSettings RemSettings
        {
            get => m_remSettings;
            set => SetProperty(value, ref m_remSettings);
        }

        public AudSettings AudSettings { get; }

        /// <summary>Drawn for a report rather than on screen.</summary>
        public bool IsPrinting { get; set; }

        /// <summary>The units of the Y axis.</summary>
        public RemCurveType CurveTypeUnits
        {
            get => m_curveTypeUnits;
            set => SetProperty(value, ref m_curveTypeUnits);
        }

        /// <summary>Lowest value [dB] of the Y axis.</summary>
        public double StartY
        {
            get => m_startY;
            set => SetProperty(value, ref m_startY);
        }

        /// <summary>Span [dB] of the Y axis.</summary>
        public double RangeY
        {
            get => m_rangeY;
            set => SetProperty(value, ref m_rangeY);
        }

        /// <summary>Highest frequency [Hz] of the X axis.</summary>
        public int MaxFrequency
        {
            get => m_maxFrequency;
            set => SetProperty(value, ref m_maxFrequency);
        }

        /// <summary>Sets a point (X frequency [Hz], Y level [dB]) on the edited curve of this graph's ear.</summary>
        public void StorePoint(Point point)
        {
            if (DataEdit != null && DataEdit.IsInEditMode) DataEdit.StorePoint(Earside, (int)point.X, point.Y);
        }

        public void DeletePoint(Point point)
        {
            if (DataEdit != null && DataEdit.IsInEditMode) DataEdit.DeletePoint(Earside, (int)point.X);
        }
    }
}
