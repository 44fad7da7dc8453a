using System.Collections.Generic;
using Common.Data.Common;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Print.ViewModels.Impedance;
using Moq;
using Xunit;

namespace Modules.ImpModule.Tests
{
    public class ImpPrintTests
    {
        private static ISession Session(Earside earside, TympCurveData curve)
        {
            var session = new SimpleSession(ModuleId.Impedance, earside);
            var dataSet = new TympDataSet();
            dataSet.Add(curve);
            session.Add(dataSet);
            return session;
        }

        // The module's Print: its tymp element is filled with the curves of its ear (left until
        // chosen otherwise) from the module's sessions. (A generated template also holds the right
        // ear's element, whose WPF graph view can't be built here.)
        [Fact]
        public void ModulePrintFillsItsTympElementWithTheCurvesOfItsEar()
        {
            Assert.Contains(typeof(PrintTympViewModel), new ImpModule(new Mock<IModuleController>().Object).PrintElements);
            var left = new TympCurveData { Compliance = 0.8 };

            var element = new PrintTympViewModel { Sessions = new List<ISession> { Session(Earside.Right, new TympCurveData()), Session(Earside.Left, left) } };

            Assert.Same(left, Assert.Single(element.TympCurveViewModels).CurveData);
        }
    }
}
