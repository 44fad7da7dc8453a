using System.Linq;
using Common.Data.Aud.Ablb;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;

namespace Common.Print.ViewModels.Aud.Ablb
{
    public partial class PrintAblbViewModel
    {
        /// <summary>
        /// The audiogram curves of the chosen ear (or of both) from the audiometry of the session,
        /// and its first balance curve; with no session or data the graph is empty.
        /// </summary>
        private void UpdateAudogramCurves()
        {
            m_audiogramCurveViewModels.Clear();
            if (m_audSession?.FirstOrDefault(n => n.TestId == TestId.Audiometry) is AudiometryDataSet dataSet)
            {
                foreach (var curveData in dataSet.Where(DoesCurveQualify))
                    m_audiogramCurveViewModels.Add(new AudiogramCurveViewModel(curveData, m_audSettings));
            }

            AblbCurveData = (m_audSession?.FirstOrDefault(n => n.TestId == TestId.Ablb) as AblbDataSet)?.FirstOrDefault();
        }
    }
}
