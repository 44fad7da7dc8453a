/*
 * Gives the audiology compliance classes access to settings and a common base for their rules.
 * AudComplianceProcessing resolves ISettingsManager from the service provider on every property
 * read and walks down to the general audiometry and compliance settings, so nothing is cached.
 * BaseAudValidationClass gives each rule an AudComplianceEvent. Its Validate overloads accept a
 * data set only when it is non-null and reports HasData.
 */
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Common;
using Common.Data.Aud.WordRecognition;
using Common.Interfaces.Data;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Services;

namespace Cores.Compliance.Aud
{
    public static class AudComplianceProcessing
    {

        #region Properties
        internal static AudiometryGeneralSettings AudGeneralSettings => AudiometrySettings.AudiometryGeneralSettings;
        internal static AudSettings AudiometrySettings => SettingsManager.GetSetting<AudSettings>();
        internal static AudComplianceSettings ComplianceSettings => AudiometrySettings.AudComplianceSettings;

        internal static ISettingsManager SettingsManager => SeldavexServiceProvider.Resolve<ISettingsManager>();

        #endregion
    }

    public class BaseAudValidationClass
    {

        public BaseAudValidationClass()
        {
            if (ComplianceEvent == null)
                ComplianceEvent = new AudComplianceEvent();
        }

        public AudComplianceEvent ComplianceEvent { get; set; }

        #region Methods
        public virtual bool Validate(Common.Data.Aud.Audiometry.AudiometryDataSet toneDataSet)
        {
            return (toneDataSet != null && toneDataSet.HasData);
        }

        public virtual bool Validate(Common.Data.Aud.SpeechRecognition.SpeechRecognitionDataSet srtDataSet)
        {
            return (srtDataSet != null && srtDataSet.HasData);
        }

        /// <summary>
        /// Unlike the other two overloads, this one is internal and not virtual, so subclasses
        /// cannot override it.
        /// </summary>
        internal bool Validate(WordRecognitionDataSet wrDataSet)
        {
            return (wrDataSet != null && wrDataSet.HasData);
        }
        #endregion
    }

    internal class ConditionalCalculationCompliance
    {
        public ConditionalCalculationCompliance()
        {
        }
    }

}
