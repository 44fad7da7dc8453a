/*
 * Holds the client details a fitting uses: age band, gender, client type, hearing aid experience
 * and language type, each stored in a field and written through the base class's SetProperty. Age
 * is kept twice. FittingAge is the stored choice shown to the user. DateOfBirth is excluded from
 * JSON and from the view, and is worked out from FittingAge unless a real date has been set.
 * Setting DateOfBirth pushes a matching age band into FittingAge, so the two stay in step in that
 * direction.
 */
using System;
using Common.Config.Attributes;
using Common.Interfaces.Targets;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Rem.Fitting
{
    public class FittingClientSettings : Settings
    {
        private FittingAge m_fittingAge = FittingAge.Adult;
        private Gender m_gender;
        private DateTime? m_dateOfBirth;

        private ClientType m_clientType = ClientType.Adult;

        private HearingAidExperience m_hearingAudExperience = HearingAidExperience.NewUser;

        private FittingLanguage m_fittingLanguage = FittingLanguage.NonTonal;

        [Group("Client_Group")]
        [View(ViewType.ComboBox)]
        [ExcludedValues(FittingAge.None, FittingAge.Undefined)]
        [Label("Age_Desc")]
        public FittingAge FittingAge
        {
            get { return m_fittingAge; }
            set => SetProperty(value, ref m_fittingAge);
        }

        [JsonIgnore]
        [DoNotShow]
        public DateTime DateOfBirth
        {
            get
            {
                // A null or default(DateTime) date counts as unset, so the getter falls back to a
                // date derived from the current age band; assigning default(DateTime) therefore
                // reads back as the FittingAge date.
                return m_dateOfBirth == null || m_dateOfBirth == default(DateTime)
                    ? m_fittingAge.ToDateOfBirth()
                    : m_dateOfBirth.Value;
            }

            set
            {
                // FittingAge is recomputed only when SetProperty reports a change, and it goes
                // through the FittingAge setter rather than the field.
                if (SetProperty<DateTime?>(value, ref m_dateOfBirth))
                    FittingAge = m_dateOfBirth?.ToFittingAge() ?? FittingAge.Undefined;
            }
        }

        [Group("Client_Group")]
        [AvailableValues(Gender.Unknown, Gender.Male, Gender.Female)]
        [Label("Gender_Desc")]
        public Gender Gender
        {
            get { return m_gender; }
            set => SetProperty(value, ref m_gender);
        }

        [Group("Client_Group")]
        [ExcludedValues(ClientType.Undefined)]
        [Label("ClientType_Desc")]
        public ClientType ClientType
        {
            get { return m_clientType; }
            set => SetProperty(value, ref m_clientType);
        }

        [Group("Client")]
        [ExcludedValues(HearingAidExperience.Undefined)]
        [Label("HearingAidExperience_Desc")]
        public HearingAidExperience HearingAidExperience
        {
            get { return m_hearingAudExperience; }
            set => SetProperty(value, ref m_hearingAudExperience);
        }

        [Group("Client")]
        [ExcludedValues(FittingLanguage.Undefined)]
        [Label("Language_Desc")]
        public FittingLanguage LanguageType
        {
            get { return m_fittingLanguage; }
            set => SetProperty(value, ref m_fittingLanguage);
        }
    }
}
