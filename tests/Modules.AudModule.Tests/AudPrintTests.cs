using System.Collections.Generic;
using System.Linq;
using Common.Config.Suite;
using Common.Data.Aud.Ablb;
using Common.Data.Aud.Audiometry;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Print.ViewModels;
using Common.Print.ViewModels.Aud.Ablb;
using Common.Print.ViewModels.Standard;
using Moq;
using Xunit;

namespace Modules.AudModule.Tests
{
    public class AudPrintTests
    {
        // The module's ABLB graph element, placed in a template and filled, shows the audiogram
        // curves of both ears and the balance curve of the module's session; the ABLB legend
        // lists the same balance curve.
        [Fact]
        public void AblbElementsAreFilledFromTheAudSession()
        {
            var controller = new Mock<IModuleController>();
            var elements = new AudModule(controller.Object).PrintElements;
            Assert.Contains(typeof(PrintAblbLegendViewModel), elements);
            var printing = new PrintingViewModel(new PrintSettings(), controller.Object);
            var template = printing.CreateTemplate("AUD", elements.Where(t => t.Namespace == typeof(PrintAblbViewModel).Namespace));

            var session = new SimpleSession(ModuleId.Aud, Earside.Both);
            var audiometry = new AudiometryDataSet();
            var left = new AudiometryCurveData { Earside = Earside.Left };
            var right = new AudiometryCurveData { Earside = Earside.Right };
            audiometry.Add(left);
            audiometry.Add(right);
            var ablb = new AblbDataSet();
            var balance = new AblbCurveData();
            ablb.Add(balance);
            session.Add(audiometry);
            session.Add(ablb);
            // Fill also loads each element's WPF view, which doesn't run here: the elements take the sessions as Fill gives them.
            var sessions = new List<ISession> { new SimpleSession(ModuleId.Rem, Earside.Left), session };
            foreach (var element in template.FindAll<PrintElementViewModel>())
                element.Sessions = sessions;

            var all = template.FindAll<PrintElementViewModel>().ToList();
            var graph = all.OfType<PrintAblbViewModel>().Single();
            Assert.Equal(new[] { left, right }, graph.AudiogramCurveViewModels.Select(c => c.AudiometryCurveData));
            Assert.Same(balance, graph.AblbCurveData);
            Assert.Same(balance, all.OfType<PrintAblbLegendViewModel>().Single().AblbCurveData);
        }
    }
}
