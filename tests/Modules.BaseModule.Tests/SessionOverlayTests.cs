/*
 * Drives BaseSessionOverlayController through a small subclass whose overlay view models each add
 * one mocked legend, with the client's sessions and the module's current sessions served by mocks.
 * The controller lists only earlier sessions of its module and test, newest first. Toggling an
 * entry adds or removes that session's curves in OverlayCurveViewModels.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Modules.BaseModule.ViewModels.Common;
using Moq;
using Seldavex.MvvmTools.Collections;
using Xunit;

namespace Modules.BaseModule.Tests
{
    public class SessionOverlayTests
    {
        /// <summary>An earlier session overlay showing one curve.</summary>
        private class OverlayViewModel : BaseSessionOverlayViewModel
        {
            public OverlayViewModel(ISession session, TestId testId) : base(session, testId, null) { }

            /// <summary>
            /// Each overlay contributes exactly one legend, so a toggled session adds one curve.
            /// </summary>
            protected override void UpdateCurves() => m_legends.Add(new BaseLegendViewModel(Mock.Of<ICurveViewModel>()));
        }

        private class OverlayController : BaseSessionOverlayController
        {
            public OverlayController(IModuleController moduleController) : base(ModuleId.Aud, TestId.Audiometry, moduleController) { }

            protected override BaseSessionOverlayViewModel CreateSessionOverlayViewModel(ISession session, TestId testId) => new OverlayViewModel(session, testId);
        }

        private static ISession Session(ModuleId moduleId, int daysAgo, TestId testId)
        {
            // One data set per session, carrying the test id that decides whether the session is
            // listed.
            var data = new[] { Mock.Of<IDataSet>(d => d.TestId == testId) };
            var session = new Mock<ISession>();
            session.Setup(s => s.ModuleId).Returns(moduleId);
            session.Setup(s => s.CreationDate).Returns(DateTime.Today.AddDays(-daysAgo));
            // The lambda makes a fresh enumerator on each call, so the session can be walked more
            // than once.
            session.Setup(s => s.GetEnumerator()).Returns(() => data.AsEnumerable().GetEnumerator());
            return session.Object;
        }

        private static OverlayController Controller(ISession[] current, params ISession[] clientSessions)
        {
            // Earlier sessions come from the database's selected client, while the module
            // controller's own Sessions hold the current one.
            var client = Mock.Of<IClient>(c => c.Sessions == new ObservableCollection<ISession>(clientSessions));
            var moduleController = Mock.Of<IModuleController>(m => m.Sessions == new ObservableCollection<ISession>(current)
                                                                   && m.Database == Mock.Of<IDatabase>(d => d.SelectedClient == client)
                                                                   && m.SettingsManager == Mock.Of<ISettingsManager>());
            return new OverlayController(moduleController);
        }

        [Fact]
        public void EarlierSessionsOfTheTestAreListedNewestFirstInTurnColours_AndAToggledOneShowsItsCurves()
        {
            var current = Session(ModuleId.Aud, 0, TestId.Audiometry);
            var older = Session(ModuleId.Aud, 5, TestId.Audiometry);
            var newer = Session(ModuleId.Aud, 2, TestId.Audiometry);
            // Of the five, the current session itself, the Stenger one and the REM one are left
            // out. That leaves newer (2 days ago) and older (5 days ago).
            var overlays = Controller(new[] { current }, older, current, Session(ModuleId.Aud, 1, TestId.Stenger), Session(ModuleId.Rem, 1, TestId.Audiometry), newer);

            overlays.IsActive = true;

            Assert.Equal(new[] { newer.CreationDate, older.CreationDate }, overlays.OverlaySessionViewModels.Select(o => DateTime.Parse(o.Title)));
            // Colours go by position in the list: LightSeaGreen first, then DarkSalmon.
            Assert.Equal(new Color?[] { Colors.LightSeaGreen, Colors.DarkSalmon }, overlays.OverlaySessionViewModels.Select(o => o.OverrideColor));
            Assert.Empty(overlays.OverlayCurveViewModels);

            // Index 1 is the older session, and a second toggle takes its curves off again.
            overlays.ToggleSession(1);
            Assert.Equal(overlays.OverlaySessionViewModels[1].Legends.Select(l => l.CurveViewModel), overlays.OverlayCurveViewModels);
            overlays.ToggleSession(1);
            Assert.Empty(overlays.OverlayCurveViewModels);
        }

        [Fact]
        public void WithoutACurrentSessionEveryEarlierSessionIsListed()
        {
            // IsActive is never set here, yet index 0 must still reach the only earlier session.
            var overlays = Controller(new ISession[0], Session(ModuleId.Aud, 3, TestId.Audiometry));

            overlays.ToggleSession(0);

            Assert.Single(overlays.OverlayCurveViewModels);
        }
    }
}
