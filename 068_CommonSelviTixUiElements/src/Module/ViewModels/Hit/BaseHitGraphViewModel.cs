using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>
    /// The graph of one ear of a HIT test: the data view model whose curves it draws, the test it
    /// belongs to (null when printed), the units and range of its axes.
    /// </summary>
    public abstract class BaseHitGraphViewModel : PropertyChangeHelper, IHitGraphViewModel
    {
        private Earside m_earside;
        private HitCurveType m_curveTypeUnits;
        private double m_startY;
        private double m_rangeY = 100;
        private int m_maxFrequency = 8000;
        private bool m_isIcon;
        private bool m_isPrinting;

        protected BaseHitGraphViewModel(Earside earside, IHitDataViewModel dataViewModel, IHitTestViewModel testViewModel)
        {
            m_earside = earside;
            DataViewModel = dataViewModel;
            TestViewModel = testViewModel;
            m_curveTypeUnits = dataViewModel?.CurveType ?? HitCurveType.Undefined;
        }

        public Earside Earside
        {
            get => m_earside;
            set => SetProperty(value, ref m_earside);
        }

        public IHitDataViewModel DataViewModel { get; }

        public IHitTestViewModel TestViewModel { get; }

        /// <summary>The units of the Y axis.</summary>
        public HitCurveType CurveTypeUnits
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

        /// <summary>Drawn small, without axis texts.</summary>
        public bool IsIcon
        {
            get => m_isIcon;
            set => SetProperty(value, ref m_isIcon);
        }

        /// <summary>Drawn for a report rather than on screen.</summary>
        public bool IsPrinting
        {
            get => m_isPrinting;
            set => SetProperty(value, ref m_isPrinting);
        }
    }
}
