using System.Collections.Generic;
using System.Linq;
using Common.Config.Suite;
using Common.Config.TestSettings.Hit;
using Common.Data.Common;
using Common.Data.Hit.AttackRelease;
using Common.Data.Hit.Common;
using Common.Data.Hit.InputOutput;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Print.ViewModels;
using Common.Print.ViewModels.Hit;
using Common.Print.ViewModels.Standard;
using Common.SuiteTools;
using Moq;
using Xunit;

namespace Modules.HitModule.Tests
{
    public class HitPrintTests
    {
        // The module's print: its template (one element of each kind the module hands out), filled
        // with the sessions and loaded for printing, draws the input/output and attack/release
        // curves of the ear's HIT session, each with its legend line in the ear's colour, and the
        // HIT graph the coupler output of its test over a level range of at least 100 dB.
        [Fact]
        public void PrintElementsAreFilledFromTheHitSession()
        {
            var settings = new Mock<ISettingsManager>();
            SuiteProps.Configuration = Mock.Of<IConfiguration>(c => c.SettingsManager == settings.Object && c.DataPath == System.IO.Path.GetTempPath());
            settings.Setup(s => s.GetSetting<HitSettings>()).Returns(new HitSettings());
            var controller = new Mock<IModuleController>().Object;
            var printing = new PrintingViewModel(new PrintSettings(), controller);
            var template = printing.GetTemplate(new HitModule(controller));
            // The client's header placed first has rich text views of WPF, which don't load here.
            template.Pages[0].Cells.RemoveAt(0);

            var session = new SimpleSession(ModuleId.Hit, Earside.Left);
            var inputOutput = new HitDataSet(TestId.InputOutput);
            inputOutput.Add(new InputOutputCurveData { Frequency = 2000, Points = new[] { new ProbePoint(2000, 50, 85), new ProbePoint(2000, 90, 112) } });
            var attackRelease = new HitDataSet(TestId.AttackRelease);
            attackRelease.Add(new AttackReleaseCurveData { Frequency = 2000, AttackPoints = new[] { new AttackReleasePoint(0, 80), new AttackReleasePoint(5, 103) } });
            var probe = new HitDataSet(TestId.ReferenceEarBefore);
            probe.Add(new HitProbeCurveData(new[] { new ProbePoint(500, 60, 87), new ProbePoint(1000, 60, 104) }));
            session.Add(inputOutput);
            session.Add(attackRelease);
            session.Add(probe);
            printing.Fill(template, new List<ISession> { new SimpleSession(ModuleId.Hit, Earside.Right), session });
            var elements = template.FindAll<PrintElementViewModel>().ToList();
            Assert.All(elements, e => Assert.True(e.Load(true)));

            var io = elements.OfType<HitInputOutputGraphPrintElementViewModel>().Single();
            var ioCurve = io.LiveHitCurves.Single();
            Assert.Equal(new[] { 50d, 90d }, ioCurve.X);
            Assert.Equal(new[] { 85d, 112d }, ioCurve.Y);
            Assert.Equal(70, io.GraphViewModel.StartY);
            Assert.Equal(System.Windows.Media.Colors.Blue, io.HitPrintGraphLegendViewModels.Single().LineColor);

            var ar = elements.OfType<HitAttackReleaseGraphPrintElementViewModel>().Single();
            Assert.Equal(new[] { 80d, 103d }, ar.AttackReleaseCurveViewModels.Single().AttackPoints.Select(p => p.Y));
            Assert.Equal(60, ar.GraphViewModel.RangeY);
            Assert.Single(ar.HitPrintGraphLegendViewModels);

            var graph = elements.OfType<HitGraphPrintElementViewModel>().Single(e => e.Earside == Earside.Left);
            Assert.Equal(new[] { 87d, 104d }, graph.VisibleHitCurves.Single().Y);
            Assert.Equal((80, 100), (graph.GraphViewModel.StartY, graph.GraphViewModel.RangeY));
        }
    }
}
