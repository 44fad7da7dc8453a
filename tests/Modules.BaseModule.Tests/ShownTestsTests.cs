/*
 * Checks that ShownTestSettings shows the tests the user ticks, keeps an unticked known test
 * hidden, and adds a test that appears among the module's known tests for the first time.
 */
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Modules.BaseModule.ViewModels.Setup;
using Xunit;

namespace Modules.BaseModule.Tests
{
    public class ShownTestsTests
    {
        [Fact]
        public void TickingATestShowsIt_AndATestTheModuleOffersAnewIsShown()
        {
            var settings = new ShownTestSettings(TestId.Audiometry);
            settings.UpdateKnownTests(ModuleId.Aud, new[] { TestId.Audiometry, TestId.Stenger });
            var stenger = new ShownTestViewModel(TestId.Stenger, settings);
            var audiometry = new ShownTestViewModel(TestId.Audiometry, settings);

            Assert.False(stenger.IsShown);
            stenger.IsShown = true;
            audiometry.IsShown = false;
            Assert.Equal(new[] { TestId.Stenger }, settings.TestsToShow.ToArray());

            // Sisi is new to the known list, so it is shown. Audiometry was already known, so it
            // stays hidden.
            settings.UpdateKnownTests(ModuleId.Aud, new[] { TestId.Audiometry, TestId.Stenger, TestId.Sisi });
            Assert.Equal(new[] { TestId.Stenger, TestId.Sisi }, settings.TestsToShow.ToArray());
        }
    }
}
