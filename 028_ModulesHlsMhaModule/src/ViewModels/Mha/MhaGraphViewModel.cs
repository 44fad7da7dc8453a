using System;
using System.Windows;

using Common.Interfaces.Enums;

using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.HlsMhaModule.ViewModels.Mha
{
    /// <summary>
    /// The gain graph of the hearing aid simulator: the gain curves of both ears, the ear being
    /// edited and the gain range [dB]; the points the user sets or deletes go to the test.
    /// </summary>
    public class MhaGraphViewModel : PropertyChangeHelper
    {
        private readonly Action<Point, Earside> m_storePoint;
        private readonly Action<Point, Earside> m_deletePoint;
        private Earside m_currentEarside = Earside.None;
        private MhaGainCurveViewModel m_leftGainCurveViewModel;
        private MhaGainCurveViewModel m_rightGainCurveViewModel;

        public MhaGraphViewModel(Action<Point, Earside> storePoint, Action<Point, Earside> deletePoint)
        {
            m_storePoint = storePoint;
            m_deletePoint = deletePoint;
        }

        public double MinY => 0;

        public double MaxY => 80;

        public Earside CurrentEarside
        {
            get => m_currentEarside;
            set => SetProperty(value, ref m_currentEarside);
        }

        public MhaGainCurveViewModel LeftGainCurveViewModel
        {
            get => m_leftGainCurveViewModel;
            set => SetProperty(value, ref m_leftGainCurveViewModel);
        }

        public MhaGainCurveViewModel RightGainCurveViewModel
        {
            get => m_rightGainCurveViewModel;
            set => SetProperty(value, ref m_rightGainCurveViewModel);
        }

        /// <summary>Sets a point (X frequency [Hz], Y gain [dB]) on the curve of an ear.</summary>
        public void StorePoint(Point point, Earside earside) => m_storePoint(point, earside);

        public void DeletePoint(Point point, Earside earside) => m_deletePoint(point, earside);
    }
}
