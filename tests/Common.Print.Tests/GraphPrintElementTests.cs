using System;
using System.Collections.Generic;
using System.IO;
using Common.Config;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Stenger;
using Common.Data.Common;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Print.ViewModels.Aud.Stenger;
using Common.Print.ViewModels.Hit;
using Common.Print.ViewModels.Impedance;
using Common.SuiteTools;
using Seldavex.MvvmTools.Services;
using Tests.Shared;
using Xunit;

namespace Common.Print.Tests
{
    // The graph print elements, loaded with the default settings.
    public class GraphPrintElementTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public GraphPrintElementTests()
        {
            // The settings the element loads: the defaults, in a folder of the test's own.
            Directory.CreateDirectory(m_dir);
            var values = new Dictionary<string, object> { ["CommonSettingsPath"] = m_dir, ["DataPath"] = m_dir, ["DefaultSettingsPath"] = m_dir, ["CompanyDataPath"] = m_dir };
            SuiteProps.Configuration = Fake<IConfiguration>.Create(values);
            values["SettingsManager"] = new SettingsManager(SuiteProps.Configuration);
        }

        public void Dispose()
        {
            SeldavexServiceProvider.UnRegister<ISettingsManager>();
            Directory.Delete(m_dir, true);
        }

        private static ISession StengerSession(StengerCurveData curve, params IDataSet[] dataSets)
        {
            var session = new SimpleSession(ModuleId.Aud, Earside.Both);
            var dataSet = new StengerDataSet();
            dataSet.Add(curve);
            session.Add(dataSet);
            foreach (var other in dataSets)
                session.Add(other);
            return session;
        }

        // The graph shows the Stenger curve of the session it is given now, also when that session
        // holds no pulsed tone audiometry, not the curve of the session before.
        [Fact]
        public void GraphShowsTheStengerCurveOfASessionWithoutAudiometry()
        {
            var element = new PrintStengerViewModel { Sessions = new List<ISession> { StengerSession(new StengerCurveData(), new AudiometryDataSet()) } };
            element.Load(true);
            Assert.NotNull(element.StengerCurveData);
            var curve = new StengerCurveData();

            element.Sessions = new List<ISession> { StengerSession(curve) };

            Assert.Same(curve, element.StengerCurveData);
        }

        // The fitting graph shows the client's audiogram (threshold and UCL are shown by default);
        // in the ear canal, whose targets the default prescription gives. Both ears are shown, and
        // the right ear, which has no audiogram, does not repeat the left ear's curve.
        [Fact]
        public void FittingGraphShowsTheAudiogram()
        {
            var audiogram = new AudiometryCurveData { Earside = Earside.Left, ThresholdType = ThresholdType.Threshold, AudioMode = AudioMode.HL };
            foreach (var frequency in new[] { 250, 500, 1000, 2000, 4000 })
                audiogram.Add(new AudiometryDataPoint(frequency, 50));
            var dataSet = new AudiometryDataSet();
            dataSet.Add(audiogram);
            var session = new SimpleSession(ModuleId.Aud, Earside.Both);
            session.Add(dataSet);
            var element = new HitGraphPrintElementViewModel { TestId = TestId.HitFitting, CurveType = HitCurveType.EarCanal, Earside = Earside.Both, Sessions = new List<ISession> { session } };

            element.Load(true);

            Assert.Single(element.Audiograms, c => c.AudiometryCurveData.ThresholdType == ThresholdType.Threshold && c.AudiometryCurveData.Earside == Earside.Left);
        }

        // A copy of a graph element offers the tests and curve types the element offers, each once,
        // and shows the element's tympanograms, each once.
        [Fact]
        public void ACopyHoldsEachTestCurveTypeAndTympanogramOnce()
        {
            var hit = new HitGraphPrintElementViewModel { TestId = TestId.EquivalentInputNoise };
            var hitCopy = (HitGraphPrintElementViewModel)hit.Clone();
            Assert.Equal(hit.TestIds, hitCopy.TestIds);
            Assert.Equal(hit.CurveTypes, hitCopy.CurveTypes);

            var tymp = new TympDataSet();
            tymp.Add(new TympCurveData());
            var session = new SimpleSession(ModuleId.Impedance, Earside.Left);
            session.Add(tymp);
            var element = new PrintTympViewModel { Sessions = new List<ISession> { session } };
            var copy = (PrintTympViewModel)element.Clone();
            Assert.Equal(element.TympCurveViewModels, copy.TympCurveViewModels);
        }
    }
}
