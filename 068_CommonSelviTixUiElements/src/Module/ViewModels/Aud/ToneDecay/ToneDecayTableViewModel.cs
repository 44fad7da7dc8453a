using System.Collections.Generic;
using Common.Data.Aud.ToneDecay;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.ToneDecay
{
    /// <summary>
    /// The tone decay results shown as a table: one block per curve, one row per point.
    /// </summary>
    public class ToneDecayTableViewModel : PropertyChangeHelper
    {
        private IList<ToneDecayCurveData> m_toneDecayCurveData;

        public IList<ToneDecayCurveData> ToneDecayCurveData
        {
            get => m_toneDecayCurveData;
            set => SetProperty(value, ref m_toneDecayCurveData);
        }
    }
}
