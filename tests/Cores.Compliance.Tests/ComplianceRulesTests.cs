/*
 * Runs the audiology compliance rules on small hand-built data sets, with every limit set in the
 * constructor so that each expected infraction follows from the test's numbers. The rules read
 * their limits from settings that the constructor registers with the service provider. They report
 * through ComplianceNotification, and the constructor collects every notification into m_events.
 * Each test calls a rule, then checks its return value and the infractions of the last event in
 * that rule's category, by the first word of each label. Curve adds tone curves to a set as it
 * builds them, while Speech returns speech curves for the caller to add.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Aud.Speech;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Moq;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Services;
using Xunit;
using Categories = Cores.Compliance.ComplianceEvent.Categories;

namespace Cores.Compliance.Tests
{
    using Cores.Compliance.Aud; // before the empty checks of the same names in Cores.Compliance

    public class ComplianceRulesTests
    {
        private readonly AudComplianceSettings m_limits;
        private readonly List<AudComplianceEvent> m_events = new List<AudComplianceEvent>();

        public ComplianceRulesTests()
        {
            // The limits are written onto this settings object, which the registered
            // ISettingsManager mock returns, so the rules see exactly these numbers.
            var settings = new AudSettings();
            m_limits = settings.AudComplianceSettings;
            m_limits.RequiredFrequenciesAC = new AsyncObservableCollection<int> { 250, 500, 1000, 2000, 4000, 8000 };
            m_limits.IORMaxAllowedIntensity = 20;
            m_limits.BNAllowedDifference = 10;
            m_limits.PSAMaximumAllowed = 10;
            m_limits.ETDNTPureTone = m_limits.ETDNTSpeech = 20;
            m_limits.MaskingDifferencePhones = 40;
            m_limits.BCMaskingRequired = 10;
            m_limits.MaximumTEBC = 60;
            m_limits.WRMaskingExceeds = 40;
            settings.AudiometryGeneralSettings.PTAFrequencies = new AsyncObservableCollection<int> { 500, 1000, 2000 };
            SeldavexServiceProvider.Register<ISettingsManager>(Mock.Of<ISettingsManager>(m => m.GetSetting<AudSettings>() == settings));
            // Every notification raised while a test runs lands in m_events, so tests read it
            // after calling a rule.
            new AudComplianceControl().ComplianceNotification += m_events.Add;
        }

        /// <summary>
        /// Each call makes a new supra-aural transducer of the given type, named after the type.
        /// </summary>
        private static TransducerData Transducer(TransducerType type) =>
            new TransducerData(new Cores.Core.Aud.TransducerManager().CreateTransducer(type.ToString(), type, TransducerSubType.SupraAural));

        /// <summary>A curve of (frequency, level[, masking level][, status]) points, added to the set.</summary>
        private static AudiometryCurveData Curve(AudiometryDataSet set, Earside ear, TransducerType type, params (int f, double level, double? mask, AudStatus status)[] points)
        {
            var curve = new AudiometryCurveData { Earside = ear, TransducerData = Transducer(type) };
            foreach (var p in points)
                curve.Add(new AudiometryDataPoint(p.f, p.level, p.status) { MaskingLevel = p.mask });
            set.Add(curve);
            return curve;
        }

        /// <summary>
        /// The defaults make an unmasked, heard point, so P(500, 10) is heard at 10 dB with no
        /// masking.
        /// </summary>
        private static (int, double, double?, AudStatus) P(int f, double level, double? mask = null, AudStatus status = AudStatus.Heard) => (f, level, mask, status);

        private static T Speech<T>(Earside ear, TransducerType type, params (int level, int? mask, AudStatus status)[] points) where T : SpeechCurveData, new()
        {
            var curve = new T { Earside = ear, TransducerData = Transducer(type) };
            foreach (var p in points)
                curve.Add(new SpeechDataPoint { Level = p.level, MaskingLevel = p.mask, Status = p.status, FixedScore = 50 });
            return curve;
        }

        private string[] Labels(Categories category) =>
            m_events.Last(e => e.Category == category).Infractions.Select(i => i.Label.Split(' ')[0]).ToArray();

        [Fact]
        public void RequiredFrequenciesAreMissedInsideTheCurveUnderTestAndAlsoOutsideOnAFinishedCurve()
        {
            var tone = new AudiometryDataSet();
            var underTest = Curve(tone, Earside.Right, TransducerType.AC, P(500, 10), P(1000, 10), P(4000, 10));
            Curve(tone, Earside.Left, TransducerType.AC, P(500, 10), P(1000, 10), P(2000, 10), P(4000, 10));
            var details = new CurveDetails { Earside = Earside.Right, TransducerData = underTest.TransducerData };

            // The right curve spans 500 to 4000 Hz, so the untested 2000 Hz inside that span
            // counts, while its untested 250 and 8000 Hz outside it do not.
            Assert.True(new MissingValueCompliance(details).MissingRequiredFrequencies(tone));

            // 2000 Hz on the right ear; 250 and 8000 Hz on the finished left ear.
            Assert.Equal(3, m_events.Single(e => e.Category == Categories.RequiredFrequencies).Infractions.Count);
            // Required values missing from the unsorted tested list come back in ascending order:
            // 1000, which lies between the tested 500 and 2000, is flagged false, and 8000 is
            // flagged true.
            Assert.Equal(new List<(int, bool)> { (1000, false), (8000, true) },
                MissingValueCompliance.FindOutOfComplianceValues(new List<int> { 4000, 500, 2000, int.MaxValue }, new List<int> { 8000, 1000, 500 }));
        }

        [Fact]
        public void NoRequiredFrequencyIsReportedMissingWhenAllAreTested()
        {
            var tone = new AudiometryDataSet();
            var underTest = Curve(tone, Earside.Right, TransducerType.AC, P(250, 10), P(500, 10), P(1000, 10), P(2000, 10), P(4000, 10), P(8000, 10));
            var details = new CurveDetails { Earside = Earside.Right, TransducerData = underTest.TransducerData };

            Assert.False(new MissingValueCompliance(details).MissingRequiredFrequencies(tone));
            // A pass still raises the category's event, with an empty infraction list.
            Assert.Empty(m_events.Single(e => e.Category == Categories.RequiredFrequencies).Infractions);
        }

        [Fact]
        public void InteroctaveFrequencyIsRequiredOnlyWhereTheNeighbouringOctavesDifferEnough()
        {
            var tone = new AudiometryDataSet();
            // Neighbouring octaves differ by 0, 30, 5 and 0 dB; only the 30 dB step between 1000
            // and 2000 Hz calls for 1500 Hz.
            Curve(tone, Earside.Right, TransducerType.AC, P(500, 10), P(1000, 10), P(2000, 40), P(4000, 45), P(8000, 45));

            Assert.True(new InteroctaveCompliance().MissedInteroctaveChecks(tone));
            Assert.Single(m_events.Single().Infractions); // 1500 Hz: 10 and 40 dB around it

            m_events.Clear();
            tone.Data.Single().Add(new AudiometryDataPoint(1500, 25));
            // Testing 1500 Hz clears the infraction, and the rule returns false.
            Assert.False(new InteroctaveCompliance().MissedInteroctaveChecks(tone));
            Assert.Empty(m_events.Single().Infractions);
        }

        [Fact]
        public void AirBoneGapAsksForBoneOnTheSecondEarThenForMaskedBone()
        {
            var tone = new AudiometryDataSet();
            // At 1000 Hz, air at 50 and bone at 20 leave a 30 dB gap, over BNAllowedDifference of
            // 10; the 5 dB gap at 2000 Hz passes.
            Curve(tone, Earside.Right, TransducerType.AC, P(1000, 50), P(2000, 20));
            Curve(tone, Earside.Right, TransducerType.Bone, P(1000, 20), P(2000, 15));

            Assert.True(new RangeToleranceCompliance().BoneNeededOnSecondEar(tone));
            Assert.Equal(new[] { "5.1" }, Labels(Categories.BcAllowedDifference));

            // With bone now tested on the left ear too, the same gap asks for masked bone (5.2)
            // instead of bone on the second ear (5.1).
            Curve(tone, Earside.Left, TransducerType.Bone, P(1000, 20));
            Assert.True(new RangeToleranceCompliance().BoneNeededOnSecondEar(tone));
            Assert.Equal(new[] { "5.2" }, Labels(Categories.BcAllowedDifference));
        }

        [Fact]
        public void SrtFarFromThePureToneAverageOfItsEarAndTransducerIsReported()
        {
            var tone = new AudiometryDataSet();
            Curve(tone, Earside.Right, TransducerType.AC, P(500, 30), P(1000, 40), P(2000, 50)); // PTA 40
            Curve(tone, Earside.Left, TransducerType.AC, P(500, 30), P(1000, 40)); // no PTA: 2000 Hz untested
            var srt = new SpeechRecognitionDataSet();
            srt.Add(Speech<SpeechRecognitionCurveData>(Earside.Right, TransducerType.AC, (55, null, AudStatus.Heard)));
            srt.Add(Speech<SpeechRecognitionCurveData>(Earside.Left, TransducerType.AC, (90, null, AudStatus.Heard)));

            // On the right, an SRT of 55 against a PTA of 40 is 15 apart, past PSAMaximumAllowed
            // of 10, which gives 7.1. The left SRT of 90 is not reported because that ear has no
            // PTA.
            Assert.True(new RangeToleranceCompliance().BeyondPTASRTThreshold(tone, srt));
            Assert.Equal(new[] { "7.1" }, Labels(Categories.PTASRTThreshold));

            srt.Data.First().Single().Level = 50;
            Assert.False(new RangeToleranceCompliance().BeyondPTASRTThreshold(tone, srt)); // 10 dB is allowed
        }

        [Fact]
        public void ExcessiveSkipsAreReportedForToneAndWordRecognition()
        {
            var tone = new AudiometryDataSet();
            Curve(tone, Earside.Right, TransducerType.AC, P(500, 10), P(1000, 10), P(2000, 10), P(4000, 0, null, AudStatus.DidNotTest));
            var wr = new WordRecognitionDataSet();
            wr.Add(Speech<WordRecognitionCurveData>(Earside.Left, TransducerType.AC, (40, null, AudStatus.Heard), (50, null, AudStatus.NoResponse)));

            var rules = new RangeToleranceCompliance();
            Assert.True(rules.ExcessiveUseOfSkip(tone)); // 25 % skipped
            Assert.True(rules.ExcessiveUseOfSkip(wr)); // 50 % skipped
            Assert.Equal(new[] { "8" }, Labels(Categories.ExcessiveUseOfSkipTone));
            Assert.Equal(new[] { "9" }, Labels(Categories.ExcessiveUseOfSkipWR));
        }

        [Fact]
        public void ToneMaskingRulesFindInterauralAndAirBoneGapsThatNeedMasking()
        {
            var tone = new AudiometryDataSet();
            Curve(tone, Earside.Right, TransducerType.AC, P(1000, 70), P(2000, 30));
            Curve(tone, Earside.Left, TransducerType.AC, P(1000, 10), P(2000, 20));
            Curve(tone, Earside.Right, TransducerType.Bone, P(1000, 10), P(2000, 25));

            // At 2000 Hz the ears differ by 30 - 20 = 10 and the right air-bone gap is 30 - 25 =
            // 5, both within their limits.
            new RangeToleranceCompliance().EffectiveMaskingRules(tone);

            // 1000 Hz: 60 dB between the ears with phones (10.3), air-bone gap of 60 dB on the right
            // ear, which needs masking (11.1) and is no acceptable gap (11.2); 2000 Hz is fine.
            Assert.Equal(new[] { "10.3+4", "11.2+", "11.1" }, Labels(Categories.EffectiveMaskingRules));
        }

        [Fact]
        public void ToneMaskingRulesReportNoProblemForEarsThatNeedNoMasking()
        {
            var tone = new AudiometryDataSet();
            Curve(tone, Earside.Right, TransducerType.AC, P(1000, 20), P(2000, 25));
            Curve(tone, Earside.Left, TransducerType.AC, P(1000, 20), P(2000, 25));

            // With equal ears and no bone curve, the rule returns false and its event carries no
            // infractions.
            Assert.False(new RangeToleranceCompliance().EffectiveMaskingRules(tone));
            Assert.Empty(Labels(Categories.EffectiveMaskingRules));
        }

        [Fact]
        public void UnmaskedSpeechFarAboveTheOtherEarsBoneIsReported()
        {
            var tone = new AudiometryDataSet();
            Curve(tone, Earside.Left, TransducerType.Bone, P(1000, 10), P(2000, 30));
            var wr = new WordRecognitionDataSet();
            wr.Add(Speech<WordRecognitionCurveData>(Earside.Right, TransducerType.AC, (60, null, AudStatus.Heard), (45, null, AudStatus.Heard)));

            // Only the 60 dB point is reported: 45 is 35 above the left bone's 10, which is within
            // WRMaskingExceeds of 40.
            Assert.True(new RangeToleranceCompliance().EffectiveMaskingRules(tone, wr));
            Assert.Equal(new[] { "12.1+4" }, Labels(Categories.EffectiveMaskingRulesWR)); // 60 dB is 50 above 10
        }
    }
}
