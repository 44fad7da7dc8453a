using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Common;
using Common.Data.Rem.Common;
using Common.Data.Rem.Recd;
using Common.Data.Rem.ReXr;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Config.Suite;
using Common.Print.ViewModels;
using Common.Print.ViewModels.Rem;
using Common.Print.ViewModels.Standard;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.SuiteTools;
using Moq;
using Xunit;

namespace Modules.RemModule.Tests
{
    /// <summary>The REM graph element with its view left out: only the WPF view differs from the module's element.</summary>
    public class ViewlessRemPrintElement : RemPrintElementViewModel
    {
        protected override void UpdateGraphView(bool force = false) => Content = Content ?? new Control();
    }

    public class RemPrintTests
    {
        // The elements read the REM, audiometry and fitting settings (their defaults here).
        public RemPrintTests()
        {
            var settings = new Mock<ISettingsManager>();
            SuiteProps.Configuration = Mock.Of<IConfiguration>(c => c.SettingsManager == settings.Object && c.DataPath == System.IO.Path.GetTempPath());
            var rem = new RemSettings();
            rem.GeneralRemSettings.SmoothIndex = SmoothIndex.None;
            settings.Setup(s => s.GetSetting<RemSettings>()).Returns(rem);
            settings.Setup(s => s.GetSetting<AudSettings>()).Returns(new AudSettings());
            settings.Setup(s => s.GetSetting<FittingSettings>()).Returns(new FittingSettings());
        }

        private static RemCurveData Curve(int minute, params (int Frequency, double Input, double Output)[] points) => new RemCurveData
        {
            CreateTime = new DateTime(2026, 1, 1, 10, minute, 0),
            Points = points.Select(p => new ProbePoint(p.Frequency, p.Input, p.Output)).ToArray()
        };

        private static ISession Session(Earside earside, params (TestId TestId, RemCurveData[] Curves)[] dataSets)
        {
            var session = new SimpleSession(ModuleId.Rem, earside);
            foreach (var (testId, curves) in dataSets)
            {
                var dataSet = new ReXrDataSet(testId);
                foreach (var curve in curves)
                    dataSet.Add(curve);
                session.Add(dataSet);
            }
            return session;
        }

        private static string Values(IRemCurveViewModel curve) => string.Join(" ", curve.Frequencies.Zip(curve.Levels, (f, l) => $"{f}:{l:0.#}"));

        // The module's print: its REM graph element, loaded for printing, shows the aided curves of
        // its ear (left until chosen otherwise) from the module's sessions, each in its own colour
        // and with its legend line.
        [Fact]
        public void ModulePrintElementShowsTheAidedCurvesOfItsEar()
        {
            Assert.Contains(typeof(RemPrintElementViewModel), new RemModule(new Mock<IModuleController>().Object).PrintElements);
            var left = new[] { Curve(1, (500, 65, 80)), Curve(2, (500, 65, 85)) };
            var element = new ViewlessRemPrintElement
            {
                Sessions = new List<ISession> { Session(Earside.Right, (TestId.REAR, new[] { Curve(3, (500, 65, 90)) })), Session(Earside.Left, (TestId.REAR, left)) }
            };

            element.Load(true);

            Assert.Equal(new[] { "500:80", "500:85" }, element.VisibleRemCurves.Select(Values));
            Assert.Equal(2, element.VisibleRemCurves.Select(c => c.Color).Distinct().Count());
            Assert.Equal(2, element.LegendLines.OfType<RemLegendItemViewModel>().Count());

            element.Earside = Earside.Right;
            Assert.Equal("500:90", Values(element.VisibleRemCurves.Single()));
        }

        // Insertion gain is the aided gain less the unaided gain, so without an unaided curve the ear shows none.
        [Fact]
        public void InsertionGainNeedsTheUnaidedCurve()
        {
            var aided = (TestId.REAR, new[] { Curve(1, (500, 65, 85), (1000, 65, 95)) });
            var element = new ViewlessRemPrintElement { Sessions = new List<ISession> { Session(Earside.Left, aided) } };
            element.Load(true);

            element.TestId = TestId.REIG;
            Assert.Empty(element.VisibleRemCurves);

            element.Sessions = new List<ISession> { Session(Earside.Left, aided, (TestId.REUR, new[] { Curve(0, (500, 65, 70), (1000, 65, 75)) })) };
            Assert.Equal("500:15 1000:20", Values(element.VisibleRemCurves.OfType<ReXrCurveViewModel>().Single(c => c.TestId == TestId.REIG)));
        }

        // The module's print of a REM session holding a RECD: Fill gives the data tables their settings
        // before the sessions, so the ear's table lists its (predicted) RECD below its aided curve. (The module's graphs and the client's header have WPF views that don't load here.)
        [Fact]
        public void ModulePrintListsTheRecdOfTheRemSession()
        {
            var controller = new Mock<IModuleController>().Object;
            var printing = new PrintingViewModel(new PrintSettings(), controller);
            var template = printing.GetTemplate(new RemModule(controller));
            foreach (var page in template.Pages)
                foreach (var cell in page.Cells.Where(c => !(c.PrintElementVM is RemTablePrintElementViewModel)).ToList())
                    page.Cells.Remove(cell);
            var session = Session(Earside.Left, (TestId.REAR, new[] { Curve(1, (500, 65, 85), (1000, 65, 95)) }));
            var recd = new RecdCurveData();
            recd.SetPredictedRecd(new[] { new GainPoint(500, 5), new GainPoint(1000, 8) });
            var recdSet = new RecdDataSet();
            recdSet.Add(recd);
            session.Add(recdSet);

            printing.Fill(template, new List<ISession> { session });

            var table = template.FindAll<PrintElementViewModel>().OfType<RemTablePrintElementViewModel>().Single(e => e.Earside == Earside.Left);
            Assert.Equal(new[] { "85-95", "5-8" }, table.RemDataContainers.Select(c => $"{c.Values.First(v => v != null)}-{c.Values.Last(v => v != null)}"));
        }

        // The data table shows the LSM test where it stands on a page beside an LSM graph (the LSM
        // module's print), else the aided response (the REM module's).
        [Fact]
        public void DataTableFollowsAnLsmGraphOnItsPage()
        {
            var controller = new Mock<IModuleController>().Object;
            var printing = new PrintingViewModel(new PrintSettings(), controller);

            TestId TableTest(Common.Interfaces.ModuleInterface.IModule module) =>
                printing.GetTemplate(module).FindAll<PrintElementViewModel>().OfType<RemTablePrintElementViewModel>().Select(e => e.TestId).Distinct().Single();

            Assert.Equal(TestId.LiveSpeechMap, TableTest(new LsmModule.LsmModule(controller)));
            Assert.Equal(TestId.REAR, TableTest(new RemModule(controller)));
        }
    }
}
