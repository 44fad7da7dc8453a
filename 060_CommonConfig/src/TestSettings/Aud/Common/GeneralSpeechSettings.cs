/*
 * Holds the speech test settings for the audiometer: whether and which speech equalization
 * applies, the dB weighting mode, the chosen microphone, and the nested speech material and norm
 * curve settings. SpeechEqType reads through SpeechEqEnabled, so the enable flag masks the stored
 * type without erasing it. The microphone choice is kept per device in a map keyed by the
 * audiometer's hardware Id. That audiometer is resolved again from the suite's IAudCore service on
 * each access. MicrophoneIndex and MultipleMicrophones are views over that map and are not
 * serialized themselves.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Aud.Speech;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Common.Config.TestSettings.Aud.Common
{
    public class GeneralSpeechSettings : Settings
    {
        private bool m_speechEqEnabled = true;
        private SpeechMaterialSettings m_speechMaterialSettings;
        private SpeechNormCurveSettings m_speechNormSettings;
        private SpeechEqType m_speechEqType;
        private TestAudioMode m_testAudioMode = TestAudioMode.Unweighted;
        /// <summary>
        /// Map from audiometer hardware Id to chosen microphone index; entries for devices other
        /// than the connected one are kept as they are.
        /// </summary>
        private IDictionary<string, int> m_microphones = new Dictionary<string, int>();

        [Group("Speech_Group")]
        [Label("Enable Speech EQ")]
        [AccessLevel(AccessLevel.Technician, true)]
        public bool SpeechEqEnabled
        {
            get => m_speechEqEnabled;
            set
            {
                // SpeechEqType's getter depends on this flag. After a change, the backing type is
                // set to None and then restored through the public setter, so SetProperty sees
                // changes on SpeechEqType and listeners can re-read it. The stored type ends up
                // unchanged.
                if (SetProperty(value, ref m_speechEqEnabled))
                {
                    SpeechEqType prevValue = m_speechEqType;
                    SpeechEqType = SpeechEqType.None;
                    SpeechEqType = prevValue;
                }
            }
        }

        [Group("Speech_Group")]
        [Label("SpeechEqualization_Desc")]
        [AvailableValues(SpeechEqType.None, SpeechEqType.ICRA57, SpeechEqType.Olsen)]
        [DoNotShow(nameof(SpeechEqEnabled), false)]
        [EnabledBinding(nameof(SpeechEqEnabled))]
        [AccessLevel(AccessLevel.Supervisor)]
        public SpeechEqType SpeechEqType
        {
            // While the flag is off, the getter reports None but m_speechEqType keeps its value,
            // so turning the flag back on brings the previous choice back.
            get => SpeechEqEnabled ? m_speechEqType : SpeechEqType.None;
            set => SetProperty(value, ref m_speechEqType);
        }

        [Group("Speech_Group")]
        [Label("dBWeighting")]
        [AvailableValues(TestAudioMode.Unweighted, TestAudioMode.Amplitude, TestAudioMode.AmplitudeNoPost)]
        [AccessLevel(AccessLevel.Supervisor)]
        public TestAudioMode TestAudioMode
        {
            get => m_testAudioMode;
            set => SetProperty(value, ref m_testAudioMode);
        }

        /// <summary>
        /// Private, yet marked JsonProperty so Json.NET writes and reads the per-device microphone
        /// map; DoNotShow keeps it out of the settings UI.
        /// </summary>
        [JsonProperty]
        [DoNotShow]
        private IDictionary<string, int> Microphones { get => m_microphones; set => m_microphones = value; }

        [JsonIgnore]
        [Label("Microphone")]
        [AvailableValues(0, 1)]
        [AvailableValueNames("1", "2")]
        [View(ViewType.ListRadioButton)]
        [DoNotShow(nameof(MultipleMicrophones), false)]
        public int MicrophoneIndex
        {
            get
            {
                var audiometer = Audiometer;
                // Returns 0 when no audiometer is reachable or the device has no entry yet. For
                // example, a map holding only device "A" → 1 gives 1 while A is connected and 0
                // for any other device.
                if (audiometer != null && m_microphones.TryGetValue(audiometer.Hardware.Id, out int result))
                {
                    return result;
                }

                return 0;
            }
            set
            {
                var audiometer = Audiometer;

                // With no audiometer, the value is dropped without notice, because there is no key
                // to store it under.
                if (audiometer != null)
                {
                    // Assigning the value already stored returns early, so no change notification
                    // fires.
                    if (m_microphones.TryGetValue(audiometer.Hardware.Id, out int result) && result == value)
                        return;

                    m_microphones[audiometer.Hardware.Id] = value;
                    OnPropertyChanged();
                }
            }
        }

        [DoNotShow]
        [JsonIgnore]
        public bool MultipleMicrophones => Audiometer?.MicrophoneNumber > 1;

        [DoNotShow]
        public SpeechMaterialSettings SpeechMaterialSettings
        {
            // Created on first read, so this getter never returns null; assigning null makes the
            // next read create a fresh default.
            get => m_speechMaterialSettings ?? (m_speechMaterialSettings = new SpeechMaterialSettings());
            set => SetProperty(value, ref m_speechMaterialSettings);
        }

        [DoNotShow]
        public SpeechNormCurveSettings NormCurveSettings
        {
            get => m_speechNormSettings ?? (m_speechNormSettings = new SpeechNormCurveSettings());
            set => SetProperty(value, ref m_speechNormSettings);
        }

        [JsonIgnore]
        [DoNotShow]
        private IAudiometer Audiometer => SuiteProps.Resolve<IAudCore>()?.Hardware?.Device?.GetInterface<IAudiometer>();
    }
}
