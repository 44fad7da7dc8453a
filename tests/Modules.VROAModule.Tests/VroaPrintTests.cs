using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Config.Suite;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.VROA;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Print.ViewModels;
using Common.Print.ViewModels.Standard;
using Common.SuiteTools;
using Modules.VROAModule.Print.ViewModels;
using Modules.VROAModule.ViewModels;
using Xunit;

namespace Modules.VROAModule.Tests
{
    public class VroaPrintTests
    {
        // The module's print: its logging result element, filled from a VROA session, tabulates the
        // session's logged trials (binaural bone conduction at first, its default choice).
        [Fact]
        public void TheLoggingResultElementTabulatesTheSessionsLog()
        {
            var controller = TraditionalVraTests.Controller();
            var session = LoggedSession(controller.Object, 1000, 30);

            var printing = new PrintingViewModel(new PrintSettings(), controller.Object);
            var template = printing.CreateTemplate("VROA", new VROAModule(controller.Object).PrintElements);
            // The client's header placed first has rich text views of WPF, which don't load here.
            template.Pages[0].Cells.RemoveAt(0);
            printing.Fill(template, new List<ISession> { new SimpleSession(ModuleId.Aud, Earside.Both), session });

            var element = template.FindAll<PrintElementViewModel>().OfType<PrintLoggingResultViewModel>().Single();
            AssertLogged(element, 1000, 30);
        }

        // A new logging result element given the sessions before it is loaded (as a copy of one is)
        // takes them and tabulates the log once loaded.
        [Fact]
        public void TheLoggingResultElementTakesSessionsBeforeItIsLoaded()
        {
            var controller = TraditionalVraTests.Controller();
            var session = LoggedSession(controller.Object, 2000, 20);

            var element = new PrintLoggingResultViewModel();
            element.Sessions = new List<ISession> { session };
            element.Load(true);

            AssertLogged(element, 2000, 20);
        }

        // A VROA session whose log holds one present response on binaural bone conduction.
        private static SimpleSession LoggedSession(IModuleController controller, int frequency, int level)
        {
            SuiteProps.Register<IModuleController>(controller);

            var dataSet = new VROADataSet(TestId.TraditionalVRA);
            dataSet.Add(new AudiometryCurveData
            {
                Earside = Earside.Both,
                TransducerData = new TransducerData { Type = TransducerType.Bone },
                ExtraData = new VRALogData { Points = new List<VRAPoint> { new VRAPoint { CreatedTime = 1, Frequency = frequency, Level = level, Result = VRAResult.Present } } }
            });
            var session = new SimpleSession(ModuleId.VROA, Earside.Both);
            session.Add(dataSet);
            return session;
        }

        private static void AssertLogged(PrintLoggingResultViewModel element, int frequency, int level)
        {
            var log = (VRALoggingViewModel)((FrameworkElement)element.Content).DataContext;
            var column = log.LoggingTables.Single().Columns.Single(c => c.HasAny);
            Assert.True(column.Equals(frequency, Earside.Both, TransducerType.Bone));
            Assert.Equal(level, column.MinimumResult);
        }
    }
}
