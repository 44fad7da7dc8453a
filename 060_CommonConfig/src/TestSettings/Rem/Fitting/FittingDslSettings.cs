/*
 * Holds two advanced fitting options, the verification signal and the environment type, which
 * start as Speech and Quiet; each is stored in a field and set through the base class's
 * SetProperty, and the Undefined value of each enum is excluded from the offered choices.
 */
using Common.Config.Attributes;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Config.TestSettings.Rem.Fitting
{
    public class FittingDslSettings : Settings
    {
        private FittingVerificationSignal m_verificationSignal = FittingVerificationSignal.Speech;

        private FittingEnvironmentType m_environmentType = FittingEnvironmentType.Quiet;

        [Group("Advanced_Group")]
        [ExcludedValues(FittingVerificationSignal.Undefined)]
        [Label("VerificationSignal_Desc")]
        public FittingVerificationSignal VerificationSignal
        {
            get { return m_verificationSignal; }
            set => SetProperty(value, ref m_verificationSignal);
        }

        [Group("Advanced_Group")]
        [ExcludedValues(FittingEnvironmentType.Undefined)]
        [Label("EnvironmentType_Desc")]
        public FittingEnvironmentType EnvironmentType
        {
            get { return m_environmentType; }
            set => SetProperty(value, ref m_environmentType);
        }
    }
}
