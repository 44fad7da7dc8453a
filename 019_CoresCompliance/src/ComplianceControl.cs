/*
 * Keeps a process-wide compliance instance, which the static constructor creates and registers
 * with SuiteProps on first use of the type. It also holds a lazily created AudComplianceControl.
 * CheckCompliance forwards to the instance's Check, which calls
 * MissingValueCompliance.MissingTest.
 */
using Common.Data.Aud.Audiometry;
using Common.Interfaces;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Interfaces.Core;
using Cores.Compliance.ViewModels;
using Common.Interfaces.Data;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using Common.SuiteTools;
using System.Windows;
using Common.Data.Aud.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common;

namespace Cores.Compliance
{
    public class ComplianceControl
    {
        #region m_members
        private static Aud.AudComplianceControl m_audCompliance;
        private static ComplianceControl m_compliance;
        #endregion

        #region PP_Properties
        /// <summary>
        /// The first read creates the controller, whose constructor also sets
        /// AudComplianceControl.Current. Later reads return the same instance.
        /// </summary>
        public static Aud.AudComplianceControl AudCompliance => m_audCompliance ?? (m_audCompliance = new Aud.AudComplianceControl());
        #endregion

        #region .CTOR
        static ComplianceControl()
        {
            if (m_compliance == null)
            {
                m_compliance = new ComplianceControl();
                // Registered under ComplianceControl so that it can be looked up through
                // SuiteProps.
                SuiteProps.Register<ComplianceControl>(m_compliance);


            }
        }
        #endregion

        #region PI_Methods
        #region Check
        /// <summary>
        /// Check the Compliance for new results
        /// </summary>
        internal static void CheckCompliance(ISession audSession)
        {
            m_compliance.Check();
        }
        #endregion
        #endregion

        private void Check()
        {
            MissingValueCompliance.MissingTest();
        }
    }
}
