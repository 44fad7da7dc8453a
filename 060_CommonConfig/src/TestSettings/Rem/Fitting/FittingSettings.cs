/*
 * Holds the fitting settings for REM: a default prescription rule for each kind of test, lazily
 * created client, output, NAL and DSL sub-settings, and per-ear hearing-aid settings. The per-ear
 * settings are not stored here but read from a HearingAidManager shared through SuiteProps. The
 * constructor seeds each rule from the culture default, falling back to the first enum value that
 * supports that kind of fitting. It then forwards the manager's left and right hearing-aid changes
 * as changes of LeftHearingAidSettings and RightHearingAidSettings. SetPrescriptionType and
 * GetPrescriptionType route a TestId to the matching rule property.
 */
using System.ComponentModel;
using System.Linq;
using Common.Config.Attributes;
using System;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Targets;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;
using ClientType = Common.Interfaces.Targets.ClientType;

namespace Common.Config.TestSettings.Rem.Fitting
{
    public class FittingSettings : Settings
    {
        #region Members
		#region Constructor
        public FittingSettings()
        {
            // The REIG rule starts from the culture default. If REIG does not support it, the
            // first declared enum value that does is used instead. If no value qualifies,
            // FirstOrDefault yields the enum's zero value.
            m_reigFittingPrescriptionType = CultureProps.FittingPrescriptionType;
            if (!m_reigFittingPrescriptionType.IsReigFittingSupported())
                m_reigFittingPrescriptionType = System.Enum.GetValues(typeof(FittingPrescriptionType)).Cast<FittingPrescriptionType>().FirstOrDefault(x => x.IsReigFittingSupported());

            // Same fallback for the REAR rule, using REAR support.
            m_rearFittingPrescriptionType = CultureProps.FittingPrescriptionType;
            if (!m_rearFittingPrescriptionType.IsRearFittingSupported())
                m_rearFittingPrescriptionType = System.Enum.GetValues(typeof(FittingPrescriptionType)).Cast<FittingPrescriptionType>().FirstOrDefault(x => x.IsRearFittingSupported());

            // Same fallback as above, checked against Live Speech Map fitting support.
            m_lsmFittingPrescriptionType = CultureProps.FittingPrescriptionType;
            if (!m_lsmFittingPrescriptionType.IsLsmFittingSupported())
                m_lsmFittingPrescriptionType = System.Enum.GetValues(typeof(FittingPrescriptionType)).Cast<FittingPrescriptionType>().FirstOrDefault(x => x.IsLsmFittingSupported());

            // Same fallback for the coupler rule, checked against HIT fitting support.
            m_couplerFittingPrescriptionType = CultureProps.FittingPrescriptionType;
            if (!m_couplerFittingPrescriptionType.IsHitFittingSupported())
                m_couplerFittingPrescriptionType = System.Enum.GetValues(typeof(FittingPrescriptionType)).Cast<FittingPrescriptionType>().FirstOrDefault(x => x.IsHitFittingSupported());

            // Reuses the suite-wide manager if one is registered, otherwise makes a new one (which
            // registers itself), so all fitting settings share one instance. The subscription is
            // never removed, so the manager keeps this object alive.
            m_hearingAidManager = SuiteProps.Resolve<HearingAidManager>() ?? new HearingAidManager();
            m_hearingAidManager.PropertyChanged += OnHearingAidManagerPropertyChanged;
        }
        #endregion

        #region HearingAidManager
        [JsonIgnore]
        public HearingAidManager HearingAidManager
        {
            get { return m_hearingAidManager; }
        }

        /// <summary>
        /// Only the left and right hearing-aid changes are forwarded, and other property names are
        /// ignored. The two per-ear properties are plain pass-throughs to the manager, so this
        /// handler is their only source of change notification.
        /// </summary>
        private void OnHearingAidManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(HearingAidManager.LeftHearingAid):
                    OnPropertyChanged(nameof(LeftHearingAidSettings));
                    break;
                case nameof(HearingAidManager.RightHearingAid):
                    OnPropertyChanged(nameof(RightHearingAidSettings));
                    break;
            }
        }
        #endregion

        #region FittingClientSettings
        public FittingClientSettings FittingClientSettings
        {
            // Created on first read. Setting null through the setter makes the next read create
            // fresh defaults, so callers never receive null. The three sub-settings below follow
            // the same pattern.
            get { return m_fittingClientSettings ?? (m_fittingClientSettings = new FittingClientSettings()); }
            set { SetProperty(value, ref m_fittingClientSettings, nameof(FittingClientSettings)); }
        }
        #endregion

        #region AvailableHearingAidPresets
        [JsonIgnore]
        public IObservableCollection<HearingAidSettings> AvailableHearingAidPresets
        {
            // Reads straight from the shared manager, so every FittingSettings instance using that
            // manager sees the same collection.
            get { return m_hearingAidManager.AvailableHearingAidPresets; }  
        }
        #endregion
        #region FittingOutputSettings
        public FittingOutputSettings FittingOutputSettings
        {
            get { return m_fittingOutputSettings ?? (m_fittingOutputSettings = new FittingOutputSettings()); }
            set { SetProperty(value, ref m_fittingOutputSettings, nameof(FittingOutputSettings)); }
        }
        #endregion
        #region FittingNalSettings
        public FittingNalSettings FittingNalSettings
        {
            get { return m_fittingNalSettings ?? (m_fittingNalSettings = new FittingNalSettings()); }
            set { SetProperty(value, ref m_fittingNalSettings, nameof(FittingNalSettings)); }
        }
        #endregion

        #region FittingDslSettings
        public FittingDslSettings FittingDslSettings
        {
            get { return m_fittingDslSettings ?? (m_fittingDslSettings = new FittingDslSettings()); }
            set { SetProperty(value, ref m_fittingDslSettings, nameof(FittingDslSettings)); }
        }
        #endregion

        #region Methods
        private global::Common.Interfaces.Data.IClient m_client;

        /// <summary>The client the targets are calculated for; null before one is set.</summary>
        public global::Common.Interfaces.Data.IClient GetClient() => m_client;

        /// <summary>Takes the client and its birth date and gender into the fitting client settings.</summary>
        public void SetClient(global::Common.Interfaces.Data.IClient client)
        {
            // The client is stored even when null. A null client then returns before the client
            // settings are touched, so the previous birth date and gender remain.
            m_client = client;
            if (client == null) return;
            // A client without a birth date leaves the earlier birth date in place, while gender
            // is always copied.
            if (client.DateOfBirth != null) FittingClientSettings.DateOfBirth = client.DateOfBirth.Value;
            FittingClientSettings.Gender = client.Gender;
        }

        public HearingAidSettings GetHearingAidSettings(Earside earside)
        {
            // Every value other than Left, not only Right, gets the right-ear settings.
            return earside == Earside.Left
                ? LeftHearingAidSettings
                : RightHearingAidSettings;
        }
        #endregion


        [JsonIgnore]
        public HearingAidSettings LeftHearingAidSettings
        {
            get { return m_hearingAidManager.LeftHearingAid; }
        }
        [JsonIgnore]
        public HearingAidSettings RightHearingAidSettings
        {
            get { return m_hearingAidManager.RightHearingAid; }
        }

        public void SetPrescriptionType(TestId testId, FittingPrescriptionType type)
        {
            // Both HINT test ids and REAR share the REAR rule. Test ids not listed are ignored and
            // change nothing.
            switch (testId)
            {
                case TestId.HintAidReceiver:
                case TestId.HintReceiver:
                case TestId.REAR:
                    RearFittingPrescriptionType = type;
                    break;
                case TestId.REIG:
                    ReigFittingPrescriptionType = type;
                    break;
                case TestId.LiveSpeechMap:
                    LsmFittingPrescriptionType = type;
                    break;
                case TestId.HitFitting:
                    CouplerFittingPrescriptionType = type;
                    break;
            }
        }

        public FittingPrescriptionType GetPrescriptionType(TestId testId)
        {
            switch (testId)
            {
                case TestId.HintAidReceiver:
                case TestId.HintReceiver:
                case TestId.REAR:
                    return RearFittingPrescriptionType;
                case TestId.REIG:
                    return ReigFittingPrescriptionType;
                case TestId.LiveSpeechMap:
                    return LsmFittingPrescriptionType;
                case TestId.HitFitting:
                    return CouplerFittingPrescriptionType;
            }
            // Test ids without a rule of their own read as None.
            return FittingPrescriptionType.None;
        }

        #region ReigFittingPrescriptionType
        /// <summary>
        /// Defined by exclusion, unlike the other three rules, which list their allowed values. The
        /// setter checks neither these attributes nor IsReigFittingSupported.
        /// </summary>
        [ExcludedValues(FittingPrescriptionType.None,
            FittingPrescriptionType.CustomDynamic,
            FittingPrescriptionType.NalR)]
        [Label("DefaultReigFittingRule_Desc")]
        public FittingPrescriptionType ReigFittingPrescriptionType
        {
            get { return m_reigFittingPrescriptionType; }
            set { SetProperty(value, ref m_reigFittingPrescriptionType, nameof(ReigFittingPrescriptionType)); }
        }
        #endregion
        #region RearFittingPrescriptionType
        [AvailableValues(FittingPrescriptionType.CustomDynamic, FittingPrescriptionType.NalR, FittingPrescriptionType.QuietSmartCoerR,
            FittingPrescriptionType.NoiseSmartCoerR)]
        [Label("DefaultRearFittingRule_Desc")]
        public FittingPrescriptionType RearFittingPrescriptionType
        {
            get { return m_rearFittingPrescriptionType; }
            set { SetProperty(value, ref m_rearFittingPrescriptionType, nameof(RearFittingPrescriptionType)); }
        }
        #endregion
        #region LsmFittingPrescriptionType
        [AvailableValues(FittingPrescriptionType.CustomDynamic, FittingPrescriptionType.NalR, FittingPrescriptionType.QuietSmartCoerR,
            FittingPrescriptionType.NoiseSmartCoerR)]
        [Label("DefaultLsmFittingRule_Desc")]
        public FittingPrescriptionType LsmFittingPrescriptionType
        {
            get { return m_lsmFittingPrescriptionType; }
            set { SetProperty(value, ref m_lsmFittingPrescriptionType, nameof(LsmFittingPrescriptionType)); }
        }
        #endregion
        #region ModuleType
        /// <summary>
        /// The module of the prescription (see FittingPrescriptionTypeExtensions.AvailableModuleTypes).
        /// </summary>
        [Label("ModuleType_Desc")]
        public FittingModuleType ModuleType
        {
            get { return m_moduleType; }
            set { SetProperty(value, ref m_moduleType, nameof(ModuleType)); }
        }
        #endregion
        #region CouplerFittingPrescriptionType
        /// <summary>
        /// The same choices as REAR and LSM, except that CustomDynamic is not offered.
        /// </summary>
        [AvailableValues(FittingPrescriptionType.NalR, FittingPrescriptionType.QuietSmartCoerR,
            FittingPrescriptionType.NoiseSmartCoerR)]
        [Label("DefaultCouplerFittingRule_Desc")]
        public FittingPrescriptionType CouplerFittingPrescriptionType
        {
            get { return m_couplerFittingPrescriptionType; }
            set { SetProperty(value, ref m_couplerFittingPrescriptionType, nameof(CouplerFittingPrescriptionType)); }
        }
        #endregion

        #endregion

        #region Fields
        private FittingPrescriptionType m_reigFittingPrescriptionType;
        private FittingPrescriptionType m_rearFittingPrescriptionType;
        private FittingPrescriptionType m_couplerFittingPrescriptionType;
        private FittingPrescriptionType m_lsmFittingPrescriptionType;
        private FittingModuleType m_moduleType;
        private FittingClientSettings m_fittingClientSettings;
        private FittingOutputSettings m_fittingOutputSettings;
        private FittingNalSettings m_fittingNalSettings;
        private FittingDslSettings m_fittingDslSettings;
        /// <summary>
        /// Readonly and exposed only through a JsonIgnore getter, so it is fixed at construction
        /// and never serialised. The rules and sub-settings above are the serialised state.
        /// </summary>
        private readonly HearingAidManager m_hearingAidManager; 
        #endregion
    }
}
