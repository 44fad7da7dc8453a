using System;
using System.Collections.Generic;
using System.IO;
using Common.Config;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Stenger;
using Common.Data.Common;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Print.ViewModels.Aud.Stenger;
using Common.SuiteTools;
using Seldavex.MvvmTools.Services;
using Tests.Shared;
using Xunit;

namespace Common.Print.Tests
{
    public class StengerPrintTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public StengerPrintTests()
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
    }
}
