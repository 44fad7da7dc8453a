/*
 * Holds the per-user audiometry settings as one root object whose sections are created on first
 * read and copied deeply by a JSON round trip. Each section getter fills its backing field with a
 * default instance when the field is null, so a null assigned through a setter comes back as a
 * fresh default on the next read. Both view sections keep a back-reference to this owner, set when
 * they are created and when they are assigned. After Json.NET fills an instance, OnDeserialized
 * refills an empty shown-test list and relinks the speech recognition norm curve to the general
 * speech settings.
 */
using System;
using System.Runtime.Serialization;

using Common.Config.Attributes;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.SpeechRecognition;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Config.TestSettings.Aud.WordRecognition;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.JsonConverters;
using Common.SuiteTools;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

using JetBrains.Annotations;

using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud
{
    [UserSpecific]
    [SettingFlags(ModuleId.Aud, global::Common.Interfaces.Setup.SettingFlags.SaveToPerson)]
    public partial class AudSettings : RootSettings, ICloneable
    {
        /// <summary>
        /// Stays null until first read, when the getter creates the default; the setter is a plain
        /// assignment that accepts null and raises no change notification.
        /// </summary>
        private GeneralAudSettings m_generalAudSettings;
        [DoNotShow]
        public GeneralAudSettings GeneralAudSettings
        {
            get { return m_generalAudSettings ?? (m_generalAudSettings = new GeneralAudSettings()); }
            set { m_generalAudSettings = value; }
        }

        private SpeechBananaSettings m_speechBananaSettings;
        [DoNotShow]
        public SpeechBananaSettings SpeechBananaSettings
        {
            get { return m_speechBananaSettings ?? (m_speechBananaSettings = new SpeechBananaSettings()); }
            // Unlike the plain assignments used by most sections here, this setter and the one for
            // HearingLossRegionSettings go through SetProperty.
            set { SetProperty(value, ref m_speechBananaSettings); }
        }

        private HearingLossRegionSettings m_hearingLossRegionSettings;
        [DoNotShow]
        public HearingLossRegionSettings HearingLossRegionSettings
        {
            get { return m_hearingLossRegionSettings ?? (m_hearingLossRegionSettings = new HearingLossRegionSettings()); }
            set { SetProperty(value, ref m_hearingLossRegionSettings); }
        }

        private AudiometryViewSettings m_audiometryViewSettings;
        [DoNotShow]
        public AudiometryViewSettings AudiometryViewSettings
        {
            // A newly created default view is linked back to this object through m_audSettings
            // before it is stored.
            get { return m_audiometryViewSettings ?? (m_audiometryViewSettings = new AudiometryViewSettings { m_audSettings = this }); }
            // Relinks any assigned view, such as one Json.NET built, to this owner; a null is
            // stored as is and later replaced by a fresh linked default.
            set
            {
                m_audiometryViewSettings = value;
                if (m_audiometryViewSettings != null)
                    m_audiometryViewSettings.m_audSettings = this;
            }
        }

        private AudiometryViewSettings m_patientViewSettings;
        [DoNotShow]
        public AudiometryViewSettings PatientViewSettings
        {
            // Same view type as AudiometryViewSettings, but its default instance starts with
            // ShowCommonSounds on; the setter keeps the owner link the same way.
            get { return m_patientViewSettings ?? (m_patientViewSettings = new AudiometryViewSettings { m_audSettings = this, ShowCommonSounds = true }); }
            set
            {
                m_patientViewSettings = value;
                if (m_patientViewSettings != null)
                    m_patientViewSettings.m_audSettings = this;
            }
        }

        private AudiometryGeneralSettings m_audiometryGeneralSettings;
        public AudiometryGeneralSettings AudiometryGeneralSettings
        {
            get { return m_audiometryGeneralSettings ?? (m_audiometryGeneralSettings = new AudiometryGeneralSettings()); }
            set { m_audiometryGeneralSettings = value; }
        }

        private AblbSettings m_ablbSettings;
        [DoNotShow]
        public AblbSettings AblbSettings
        {
            get { return m_ablbSettings ?? (m_ablbSettings = new AblbSettings()); }
            set { m_ablbSettings = value; }
        }

        private GeneralSpeechSettings m_generalSpeechSettings;
        [DoNotShow]   // Other SpeechSettings are to show to user, not this one.
        public GeneralSpeechSettings GeneralSpeechSettings
        {
            get { return m_generalSpeechSettings ?? (m_generalSpeechSettings = new GeneralSpeechSettings()); }
            set { m_generalSpeechSettings = value; }
        }

        private WordRecognitionSettings m_wordRecognitionSettings;
        public WordRecognitionSettings WordRecognitionSettings
        {
            get { return m_wordRecognitionSettings ?? (m_wordRecognitionSettings = new WordRecognitionSettings()); }
            set { m_wordRecognitionSettings = value; }
        }

        private SpeechRecognitionSettings m_speechRecognitionSettings;
        public SpeechRecognitionSettings SpeechRecognitionSettings
        {
            get { return m_speechRecognitionSettings ?? (m_speechRecognitionSettings = new SpeechRecognitionSettings()); }
            set { m_speechRecognitionSettings = value; }
        }

        private AudComplianceSettings m_audComplianceSettings;
        [DoNotShow]
        public AudComplianceSettings AudComplianceSettings
        {
            get { return m_audComplianceSettings ?? (m_audComplianceSettings = new AudComplianceSettings()); }
            set { m_audComplianceSettings = value; }
        }

        private ShownTestSettings m_shownTestSettings;
        public ShownTestSettings ShownTestSettings
        {
            // The default built from GetDefaultTests is used only when nothing was assigned or
            // deserialized into the field.
            get { return m_shownTestSettings ?? (m_shownTestSettings = new ShownTestSettings(GetDefaultTests())); }
            set { m_shownTestSettings = value; }
        }

        /// <summary>
        /// Json.NET calls this after setting every property of a deserialized instance, including
        /// the copy made by Clone. SpeechNormSettings is not serialized, so the final assignment is
        /// what reconnects it; that setter subscribes to the norm settings and rebuilds the offered
        /// SRT calculation methods.
        /// </summary>
        [OnDeserialized]
        // ReSharper disable once UnusedParameter.Local
        // ReSharper disable once UnusedMember.Local
        internal void OnDeserialized(StreamingContext context)
        {
            // keep shown tests in synch with updates of SW
            if (ShownTestSettings.TestsToShow.Count == 0)
            {
                // The defaults are added to the existing list in place, so a stored empty
                // selection ends up the same as having no selection.
                ShownTestSettings.TestsToShow.AddRange(GetDefaultTests());
            }

            // Update SpeechRecognitionSettings norm curve from GeneralSpeechSettings
            SpeechRecognitionSettings.SpeechNormSettings = GeneralSpeechSettings.NormCurveSettings;
        }

        private JsonConverter[] m_converters;
        [DoNotShow]
        [NotNull]
        [JsonIgnore]
        public override JsonConverter[] Converters
        {
            get
            {
                // Built once per instance and then reused, and kept out of the JSON itself; the
                // generic converter pairs the IObservableCollection<TestId> interface with the
                // concrete ObservableCollection<TestId>.
                return m_converters ?? (m_converters = new JsonConverter[]
                {
                    new TransducerIdConverter(),
                    new JsonGenericTypeConverter<IObservableCollection<TestId>, ObservableCollection<TestId>>()
                });
            }
        }

        public override object Clone()
        {
            if (null == this)
                return null;
            // Replace makes Json.NET create new section objects and collections instead of
            // populating the ones the lazy getters and constructors make. Without it, stored items
            // would be appended to default lists such as the shown tests.
            var jsonSerializerSettings =
                new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
            // The serialize-then-deserialize round trip yields a new object graph; the view
            // setters link the copy's views to the copy, and OnDeserialized runs on it.
            return JsonConvert.DeserializeObject<AudSettings>(JsonConvert.SerializeObject(this), jsonSerializerSettings);
        }
    }
}
