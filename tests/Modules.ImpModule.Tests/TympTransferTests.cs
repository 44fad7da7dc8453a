/*
 * Tests how TympTestViewModel routes new curves into the module's sessions. The controller and
 * database are mocked, and CreateSession hands back an in-memory SimpleSession, so nothing touches
 * a store.
 */
using Common.Data.Common;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.ImpModule.ViewModels.Tymp;
using Moq;
using Seldavex.MvvmTools.Collections;
using Xunit;

namespace Modules.ImpModule.Tests
{
    public class TympTransferTests
    {
        [Fact]
        public void CurvesFromTheSourceGoToTheEarsImpedanceSession_WithoutAStoreNothingIsKept()
        {
            var sessions = new ObservableCollection<ISession>();
            var database = new Mock<IDatabase>();
            // Each created session carries the module and ear it was asked for, which the asserts
            // below check.
            database.Setup(d => d.CreateSession(It.IsAny<ModuleId>(), It.IsAny<Earside>()))
                .Returns((ModuleId m, Earside e) => new SimpleSession(m, e));
            var controller = new Mock<IModuleController>();
            controller.Setup(c => c.Sessions).Returns(sessions);
            controller.Setup(c => c.Database).Returns(database.Object);
            var tymp = new TympTestViewModel(controller.Object, null);

            var first = new TympCurveData { Compliance = 0.8 };
            var second = new TympCurveData { Compliance = 0.5 };
            TympDataSet dataSet = tymp.NewDataAvailable(Earside.Right, first);
            // A second curve for the same ear goes into the same data set, not a new one.
            Assert.Same(dataSet, tymp.NewDataAvailable(Earside.Right, second));

            // Only one session is created for the two curves, and the data set points back to it.
            ISession session = Assert.Single(sessions);
            Assert.Equal((ModuleId.Impedance, Earside.Right), (session.ModuleId, session.Earside));
            Assert.Same(session, dataSet.Session);
            Assert.Equal(TestId.Tymp, Assert.Single(session).TestId);
            Assert.Equal(new[] { first, second }, dataSet);

            // Clearing empties the data set in place, so the reference held here sees it.
            tymp.ClearData();
            Assert.Empty(dataSet);

            // This setup replaces the earlier one. With no database, a new curve is refused and
            // the call returns null.
            controller.Setup(c => c.Database).Returns((IDatabase)null);
            Assert.Null(tymp.NewDataAvailable(Earside.Left, new TympCurveData()));
        }
    }
}
