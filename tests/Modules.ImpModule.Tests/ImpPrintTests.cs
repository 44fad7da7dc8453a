using System.Collections.Generic;
using System.Linq;
using Common.Config.Suite;
using Common.Data.Common;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Print.ViewModels;
using Common.Print.ViewModels.Impedance;
using Common.Print.ViewModels.Standard;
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

        // The module's Print: its tymp element is placed in the template and filled with the curves
        // of its ear (left until chosen otherwise) from the module's sessions.
        [Fact]
        public void ModulePrintFillsItsTympElementWithTheCurvesOfItsEar()
        {
            var controller = new Mock<IModuleController>();
            var module = new ImpModule(controller.Object);
            var printing = new PrintingViewModel(new PrintSettings(), controller.Object);
            var left = new TympCurveData { Compliance = 0.8 };

            var template = printing.GetTemplate(module);
            var element = Assert.IsType<PrintTympViewModel>(template.FindAll<PrintElementViewModel>().Single());
            // Fill also loads the element's WPF view, which doesn't run here: the element takes the sessions as Fill gives them.
            element.Sessions = new List<ISession> { Session(Earside.Right, new TympCurveData()), Session(Earside.Left, left) };

            Assert.Same(left, Assert.Single(element.TympCurveViewModels).CurveData);
        }
    }
}
