/*
 * Unit tests of the HLS and MHA equalization calculators, of the module's choice of playback
 * hardware and of HLS point rounding. The two calculator tests give the calculator a mocked
 * playback control that records the last equalization per ear in a dictionary. They then change
 * the inputs (curve points, simulation mode, audiogram levels, IsSimulating) and compare the
 * recorded gains as text, so each change must push a new equalization by itself. The module test
 * plugs a simulated device under an id and unplugs it in a finally block, whatever the outcome.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Simulators;
using Common.Config.TestSettings.Simulators.Mha;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Hardware.ONEHardware;
using Modules.HlsMhaModule.ViewModels.Hls;
using Modules.HlsMhaModule.ViewModels.Mha;
using Moq;
using Xunit;

namespace Modules.HlsMhaModule.Tests
{
    public class SimulatorTests
    {
        /// <summary>The gains per frequency of the last equalization handed to the ear; null for flat.</summary>
        private static Mock<IPlaybackControl> Playback(Dictionary<Earside, IEqualization> applied)
        {
            var playback = new Mock<IPlaybackControl>();
            // Only the latest call per ear is kept, and null is stored as given. Reading an ear
            // that was never set throws, so every read below also proves that a call was made.
            playback.Setup(p => p.SetOutputEqualization(It.IsAny<IEqualization>(), It.IsAny<Earside>()))
                .Callback((IEqualization eq, Earside ear) => applied[ear] = eq);
            return playback;
        }

        /// <summary>
        /// Renders "frequency:gain" pairs in the equalization's own point order, with the gain to
        /// one decimal (12.46 gives "12.5", 5.0 gives "5"). Null stays null so Assert.Null can
        /// check a flat output.
        /// </summary>
        private static string Gains(IEqualization eq) => eq == null ? null : string.Join(" ", eq.EqualizationPoints.Select(p => $"{p.Frequency}:{p.Gain:0.#}"));

        [Fact]
        public void MhaGainCurveAmplifiesTheEarWhileSimulating_DividedPerSimulationMode()
        {
            var applied = new Dictionary<Earside, IEqualization>();
            var settings = new MhaSettings { SimulationMode = SimulationMode.Static };
            var calculator = new MhaEqualizationCalculator(Playback(applied).Object, Earside.Right, settings);
            var curve = new MhaGainCurveViewModel(Earside.Right);
            curve.Points.Add(new MhaGainPoint(1000, 20));
            curve.Points.Add(new MhaGainPoint(500, 10));
            calculator.GainCurveViewModel = curve;
            // The key exists, so assigning a curve while not simulating already handed the ear a
            // null (flat) equalization.
            Assert.Null(applied[Earside.Right]);

            calculator.IsSimulating = true;
            // The points were added 1000 Hz first, yet come out in rising frequency order.
            Assert.Equal("500:10 1000:20", Gains(applied[Earside.Right]));

            // Points[0] is the 1000 Hz point added first. In Moderate mode its new 30 dB and the
            // 10 dB at 500 Hz both come out halved (15 and 5), with no further call from the test.
            curve.Points[0].Gain = 30;
            settings.SimulationMode = SimulationMode.Moderate;
            Assert.Equal("500:5 1000:15", Gains(applied[Earside.Right]));

            curve.Points.Clear();
            // An empty curve goes back to flat.
            Assert.Null(applied[Earside.Right]);
        }

        [Fact]
        public void HlsAudiogramAttenuatesTheEarByTheHearingLevels_PointsWithoutALevelAreLeftOut()
        {
            var applied = new Dictionary<Earside, IEqualization>();
            var calculator = new HlsEqualizationCalculator(Playback(applied).Object, Earside.Left, null) { IsSimulating = true };
            var curve = new AudiometryCurveData { Earside = Earside.Left };
            var point = new AudiometryDataPoint(500, 30);
            curve.Add(point);
            // A level of -10 dB HL gives 0 dB, not a 10 dB boost.
            curve.Add(new AudiometryDataPoint(250, -10));
            // A NotHeard point is left out, so 4000 Hz does not appear below. 250 Hz comes first
            // although it was added after 500 Hz.
            curve.Add(new AudiometryDataPoint(4000, 90, AudStatus.NotHeard));
            calculator.AudiometryCurveData = curve;
            Assert.Equal("250:0 500:-30", Gains(applied[Earside.Left]));

            // Changing the level on a point already in the curve re-applies the attenuation.
            point.Level = 45;
            Assert.Equal("250:0 500:-45", Gains(applied[Earside.Left]));

            calculator.IsSimulating = false;
            Assert.Null(applied[Earside.Left]);
        }

        [Fact]
        public void OnAFreshStartTheModuleGetsTheDeviceWhosePlaybackOpensItWhenActivated()
        {
            CModeSwitch.Plug("hls-one", new CModeSwitch.Device(1024));
            try
            {
                var hardware = new Mock<IHardware>();
                hardware.SetupGet(h => h.Id).Returns("hls-one");
                // The ONE is built on the mock before Device is set up to return it, so the module
                // reaches this same device through the hardware.
                var one = new ONE(hardware.Object);
                hardware.SetupGet(h => h.Device).Returns(one);
                var settingsManager = new Mock<ISettingsManager>();
                settingsManager.Setup(s => s.GetSetting<SimSettings>()).Returns(new SimSettings());
                var controller = new Mock<IModuleController>();
                controller.Setup(c => c.SettingsManager).Returns(settingsManager.Object);
                // Hardware is offered only under ModuleId.Aud. TryGetHardware returning it shows
                // that the module looks there.
                controller.Setup(c => c.GetHardware(ModuleId.Aud)).Returns(hardware.Object);
                var module = new HlsMhaModule(controller.Object);

                // Nothing opened the device before: the module takes it for its playback control,
                // whose activation (as the module's view model activates it) opens the device.
                Assert.Same(hardware.Object, module.TryGetHardware());
                Assert.False(one.IsOpen);
                one.GetInterface<IPlaybackControl>().Activate();
                Assert.True(one.IsOpen);
            }
            finally
            {
                // Unplugging in finally keeps the id free for other tests even when an assert
                // fails.
                CModeSwitch.Unplug("hls-one");
            }
        }

        [Fact]
        public void HlsPointsSnapToAudiometricFrequenciesAnd5dBSteps()
        {
            var settingsManager = new Mock<ISettingsManager>();
            settingsManager.Setup(s => s.GetSetting<GeneralSettings>()).Returns(new GeneralSettings());
            settingsManager.Setup(s => s.GetSetting<AudSettings>()).Returns(new AudSettings());
            settingsManager.Setup(s => s.GetSetting<SimSettings>()).Returns(new SimSettings());
            var controller = new Mock<IModuleController>();
            controller.Setup(c => c.SettingsManager).Returns(settingsManager.Object);
            // The view model reads the general, Aud and Sim settings from the manager. Moq returns
            // null for any other setting.
            var hls = new HlsTestViewModel(controller.Object, null);

            // Frequencies snap to the nearest audiometric one and are clamped to the range 125 to
            // 8000. For example, 700 goes to 750 and 12000 to 8000.
            Assert.Equal(new[] { 1500, 750, 125, 8000 }, new[] { 1300.0, 700, 20, 12000 }.Select(hls.RoundFrequency));
            // Levels round to 5 dB steps (62.4 to 60, 63 to 65) and are clamped to -10 to 120.
            Assert.Equal(new[] { 60, 65, -10, 120 }, new[] { 62.4, 63, -30, 140 }.Select(hls.RoundLevel));
        }
    }
}
