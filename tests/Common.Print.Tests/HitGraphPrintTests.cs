using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Config;
using Common.Data.Aud.Audiometry;
using Common.Data.Common;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Print.ViewModels.Hit;
using Common.SuiteTools;
using Seldavex.MvvmTools.Services;
using Tests.Shared;
using Xunit;

namespace Common.Print.Tests
{
    public class HitGraphPrintTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public HitGraphPrintTests()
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
    }
}
