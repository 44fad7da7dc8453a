using System.Linq;
using Common.Data.Aud.Ablb;
using Common.Interfaces.Enums;

namespace Common.Print.ViewModels.Aud.Ablb
{
    public partial class PrintAblbLegendViewModel
    {
        /// <summary>The first balance curve of the session, which the legend lists; none without one</summary>
        private void UpdateAblbCurves()
        {
            AblbCurveData = (m_audSession?.FirstOrDefault(n => n.TestId == TestId.Ablb) as AblbDataSet)?.FirstOrDefault();
        }
    }
}
