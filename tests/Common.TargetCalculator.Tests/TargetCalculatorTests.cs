/*
 * Tests target calculation from audiograms: which prescription is chosen for each test id, the
 * targets several formulas give for the left ear, and how calculators react to changed settings.
 * The constructor registers mocked configuration and settings services that hand out one
 * FittingSettings instance. As a result, the manager, the calculators given that instance and the
 * tests all read and change the same settings. Audiogram builds threshold curves from short text,
 * and Reig runs a calculator on a set and writes its REIG target as text for comparison.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.TargetCalculator;
using Moq;
using Seldavex.MvvmTools.Services;
using Xunit;

namespace Common.TargetCalculator.Tests
{
    public class TargetCalculatorTests : IDisposable
    {
        /// <summary>
        /// This per-test data folder is the one named in the mocked configuration; Dispose deletes
        /// it only if something created it.
        /// </summary>
        private readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "targets-" + Guid.NewGuid().ToString("N"));
        private readonly FittingSettings m_settings;
        private readonly TargetCalculatorManager m_manager;

        public TargetCalculatorTests()
        {
            SeldavexServiceProvider.Register<IConfiguration>(Mock.Of<IConfiguration>(c => c.DataPath == m_dataPath));
            m_settings = new FittingSettings();
            // GetSetting<FittingSettings> on the mocked manager returns m_settings, the same
            // object the tests later change directly.
            SeldavexServiceProvider.Register<ISettingsManager>(Mock.Of<ISettingsManager>(m => m.GetSetting<FittingSettings>() == m_settings));
            // The manager is created after both registrations, so any lookup it makes while it is
            // being built finds them.
            m_manager = new TargetCalculatorManager();
        }

        public void Dispose()
        {
            if (Directory.Exists(m_dataPath))
                Directory.Delete(m_dataPath, true);
        }

        /// <summary>Adds a left threshold curve of "frequency:level" points.</summary>
        private static AudiometryDataSet Audiogram(string points, AudiometryDataSet set = null, ITransducer transducer = null)
        {
            // Passing an existing set adds one more curve to it, as the Berger test does.
            set ??= new AudiometryDataSet();
            var curve = new AudiometryCurveData { Earside = Earside.Left, ThresholdType = ThresholdType.Threshold, AudioMode = AudioMode.HL };
            if (transducer != null)
                curve.TransducerData = new TransducerData(transducer);
            // Each space-separated pair is split at the colon, and levels are parsed with the
            // invariant culture so "2.5" reads the same in any locale; a pair without a colon
            // throws.
            foreach (var p in points.Split(' ').Select(p => p.Split(':')))
                curve.Add(new AudiometryDataPoint(int.Parse(p[0]), double.Parse(p[1], CultureInfo.InvariantCulture)));
            set.Add(curve);
            return set;
        }

        private static string Reig(ITargetCalculator calculator, AudiometryDataSet set)
        {
            calculator.DataSet = set;
            // Only the left ear is calculated, matching the curves that Audiogram builds.
            var target = calculator.CalculateTarget(Earside.Left, FittingCurveType.REIG).Target;
            // Gains are written with at most one decimal: 20 becomes "20" and 11.94 becomes
            // "11.9".
            return string.Join(" ", target.Select(p => string.Format(CultureInfo.InvariantCulture, "{0}:{1:0.#}", p.Frequency, p.Gain)));
        }

        /// <summary>
        /// The expected text lists only the frequencies the formula returns: HalfGain turns a loss
        /// of 40 into 20 and leaves out 10000. Pogo1 gives 10 and 5 less than half at 250 and 500
        /// and exactly half at 1000. Pogo2 gives 52.5 for an 85 dB loss, which is 10 more than
        /// half.
        /// </summary>
        [Theory]
        [InlineData("HalfGain", "500:40 1000:50 2000:60 10000:80", "500:20 1000:25 2000:30")]
        [InlineData("ThirdGain", "250:30 500:45 1000:60 6000:12", "250:5 500:12 1000:20 6000:0")]
        [InlineData("NalR", "250:40 500:40 1000:50 2000:60 4000:70", "250:2.9 500:11.9 1000:24 2000:25.1 4000:27.2")]
        [InlineData("NalRp", "500:80 1000:90 2000:100 4000:100", "500:39.3 1000:48.4 2000:47.5 4000:46.5")]
        [InlineData("Pogo1", "250:40 500:50 1000:60", "250:10 500:20 1000:30")]
        [InlineData("Pogo2", "250:40 500:50 2000:85", "250:10 500:20 2000:52.5")]
        public void SelectedReigPrescriptionGivesItsTargetFromTheAudiogram(string prescription, string audiogram, string expected)
        {
            // SelectPrescription takes the prescription's name as text, and the FittingType check
            // shows that the calculator created afterwards uses it.
            Assert.True(m_manager.SelectPrescription(TestId.REIG, prescription));
            var calculator = m_manager.CreateCalculator(TestId.REIG);
            calculator.Settings = m_settings;

            Assert.Equal(prescription, calculator.FittingType.ToString());
            Assert.Equal(expected, Reig(calculator, Audiogram(audiogram)));
        }

        [Fact]
        public void BergerAddsAFifthOfTheUnaidedToAidedDifferenceAboveThree()
        {
            var set = Audiogram("500:40 750:54 1000:64 2000:60");
            // This second left curve, tagged with an AC transducer, joins the same set; only 1000
            // and 2000 appear in both curves, and the targets at 500 and 750 are half the loss.
            Audiogram("1000:34 2000:50", set, Mock.Of<ITransducer>(t => t.Type == TransducerType.AC));

            Assert.Equal("500:20 750:30 1000:46 2000:40", Reig(TargetCalculatorManager.CreateTargetCalculator(FittingPrescriptionType.Berger), set));
        }

        [Fact]
        public void PrescriptionIsChosenAndStoredPerTest()
        {
            // The choices for REIG and LiveSpeechMap land in separate settings properties.
            m_manager.SelectPrescription(TestId.REIG, "HalfGain");
            m_manager.SelectPrescription(TestId.LiveSpeechMap, "Pogo2");

            Assert.Equal(FittingPrescriptionType.HalfGain, m_settings.ReigFittingPrescriptionType);
            Assert.Equal(FittingPrescriptionType.Pogo2, m_settings.LsmFittingPrescriptionType);
            Assert.Equal(FittingPrescriptionType.Pogo2, m_manager.CreateCalculator(TestId.LiveSpeechMap).FittingType);

            // A prescription set in the settings reaches the manager.
            m_settings.RearFittingPrescriptionType = FittingPrescriptionType.NalR;
            // RearFittingPrescriptionType was set directly on the shared settings, with no Select
            // call, and the manager still reports it.
            Assert.Equal(FittingPrescriptionType.NalR, m_manager.GetSelectedPrescriptionType(TestId.REAR));
            // An unknown prescription name gives no calculator rather than an exception.
            Assert.Null(m_manager.CreateCalculator("Unknown name"));
        }

        // The fitting panel offers the insertion gain formulas for REIG; every prescription a test
        // offers gives its calculator (a static type its formula's) or none, never an error.
        [Fact]
        public void OfferedPrescriptionsGiveTheirCalculatorOrNone()
        {
            // Every insertion gain formula is offered for REIG, and none of them is offered for
            // REAR.
            var insertionGain = new[] { FittingPrescriptionType.NalRp, FittingPrescriptionType.NalR, FittingPrescriptionType.Berger, FittingPrescriptionType.Pogo1,
                FittingPrescriptionType.Pogo2, FittingPrescriptionType.HalfGain, FittingPrescriptionType.ThirdGain };
            Assert.Empty(insertionGain.Except(TestId.REIG.GetPrescriptionTypes()));
            Assert.Empty(insertionGain.Intersect(TestId.REAR.GetPrescriptionTypes()));

            var offered = new[] { TestId.REIG, TestId.REAR, TestId.LiveSpeechMap, TestId.HitFitting }.SelectMany(t => t.GetPrescriptionTypes()).Distinct();
            // Assert.All fails only if creating a calculator throws; a null result passes.
            Assert.All(offered, t => TargetCalculatorManager.CreateTargetCalculator(t));
            // The static child variant of DSL reports Dsl as its FittingType.
            Assert.Equal(FittingPrescriptionType.Dsl, TargetCalculatorManager.CreateTargetCalculator(FittingPrescriptionType.DslChildStatic).FittingType);
            // After MSS is selected for REAR, CreateCalculator gives null.
            m_manager.SelectPrescription(TestId.REAR, "MSS");
            Assert.Null(m_manager.CreateCalculator(TestId.REAR));
        }

        [Fact]
        public void DslTargetWithoutRecdDoesNotFail()
        {
            var calculator = TargetCalculatorManager.CreateTargetCalculator(FittingPrescriptionType.Dsl);
            calculator.Settings = m_settings;
            calculator.DataSet = Audiogram("500:40 1000:50 2000:60");

            // The set holds only an audiogram, with no RECD data, and the call with 65 as its
            // third argument must still return a result.
            Assert.NotNull(calculator.CalculateTarget(Earside.Left, FittingCurveType.DSLv5, 65));
        }

        // A NAL setting change reports every curve the NAL-NL2 calculator gives as changed.
        [Fact]
        public void NalNl2SettingChangeReportsAllItsCurves()
        {
            var calculator = TargetCalculatorManager.CreateTargetCalculator(FittingPrescriptionType.NalNl2);
            calculator.Settings = m_settings;
            IList<FittingCurveType> changed = null;
            // changed stays null if TargetsUpdated never fires, and Except on null then throws,
            // which fails the test.
            calculator.TargetsUpdated += curves => changed = curves;

            // Raising the compression threshold by 5 is the change that must trigger
            // TargetsUpdated.
            m_settings.FittingNalSettings.WidebandSignalCompressionThreshold += 5;

            // Every supported curve type must appear in the reported list; extra entries in that
            // list would not fail the test.
            Assert.Empty(calculator.SupportedCurveTypes.Except(changed));
        }
    }
}
