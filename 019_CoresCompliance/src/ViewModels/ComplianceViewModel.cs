/*
 * View model built by ComplianceWindowViewModel around the AudComplianceControl that owns the
 * window. The parameterless constructor leaves that reference null.
 */
using Cores.Compliance.Aud;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Compliance.ViewModels
{
    public class ComplianceViewModel : PropertyChangeHelper
    {
        #region Members
        private AudComplianceControl m_audComplianceControl;
        #endregion

        #region Constructors
        public ComplianceViewModel(AudComplianceControl audComplianceControl)
        {
            m_audComplianceControl = audComplianceControl;
        }

        public ComplianceViewModel()
        {
        }
        #endregion
    }
}
