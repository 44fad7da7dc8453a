/*
 * Drives ImcControl, the IMC server, by passing JSON-RPC text to CustomCommand, then checks the
 * replies and the messages it sends out. ImcFixture registers a mocked configuration and settings
 * with SeldavexServiceProvider, then builds one ImcControl over a mocked IRemCore and records
 * every outgoing message in Sent. ImcTests shares that one server across all its tests, so Sent
 * keeps growing and IsUiMode carries over from one test to the next. ImcMeasurementTests builds
 * its own server over a simulated device plugged into CModeSwitch. Both classes sit in one
 * collection, so xUnit runs them one after the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Imc;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Hardware.ONEHardware;
using Himsa.IMC2.DataDefinitions;
using Moq;
using Newtonsoft.Json.Linq;
using Seldavex.MvvmTools.Services;
using Xunit;

namespace Common.Imc.Tests
{
    /// <summary>One IMC server for all tests, as the wrapper holds one for the program's run.</summary>
    public class ImcFixture
    {
        /// <summary>
        /// Registration comes before ImcControl is built, so the mocked configuration and settings
        /// are already in the provider when the server is made.
        /// </summary>
        public ImcFixture()
        {
            // A new folder name for each fixture, imc- followed by 32 hex digits from the "N"
            // format, so runs share no files; it serves as both the data path and the error-log
            // path.
            var dataPath = Path.Combine(Path.GetTempPath(), "imc-" + Guid.NewGuid().ToString("N"));
            var configuration = Mock.Of<IConfiguration>(c => c.DataPath == dataPath && c.ErrorLogPath == dataPath && c.ProgramKey == "Test");
            SeldavexServiceProvider.Register<IConfiguration>(configuration);
            var settings = Mock.Of<ISettingsManager>(m => m.GetSetting<FittingSettings>() == new FittingSettings() && m.GetSetting<RemSettings>() == new RemSettings());
            SeldavexServiceProvider.Register<ISettingsManager>(settings);
            // With DefaultValue.Mock, Moq answers unset IRemCore members that return mockable
            // types with further mocks instead of null; ProbeGuideReportsTheTubeDistance later
            // adds its own Start setup to this same mock.
            Core = new Mock<IRemCore> { DefaultValue = DefaultValue.Mock };
            var controller = Mock.Of<IModuleController>(m => m.SettingsManager == settings && m.Configuration == configuration
                && m.Dispatcher == Dispatcher.CurrentDispatcher && m.CheckAccess() == true);
            Control = new ImcControl(controller, Core.Object);
            // Each message the server sends out arrives here as JSON text; it is parsed into Sent
            // so tests can read the latest one with Sent.Last().
            Control.ExternalEventOccured += text => Sent.Add(JObject.Parse(text));
        }

        public Mock<IRemCore> Core { get; }
        public ImcControl Control { get; }
        public List<JObject> Sent { get; } = new List<JObject>();
    }

    /// <summary>
    /// The last IMC server made is the one the program's requests reach (ImcControl.Current): the
    /// tests that make one run one after the other.
    /// </summary>
    [Collection("IMC server")]
    public class ImcTests : IClassFixture<ImcFixture>
    {
        private readonly ImcFixture m_imc;

        public ImcTests(ImcFixture imc)
        {
            m_imc = imc;
        }

        /// <summary>
        /// Builds a JSON-RPC 2.0 request, adding params (the version and the data as JSON) only
        /// when data is given, so Discovery and most probe guide calls go without them.
        /// CustomCommand takes the text by ref and puts the reply in the same variable, which is
        /// then parsed. The return value is the command's own status, apart from any error inside
        /// the reply.
        /// </summary>
        private IMC2RetParam Call(string method, string id, object data, out JObject reply, string version = "1.0.0")
        {
            var request = new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["method"] = method };
            if (data != null)
                request["params"] = new JObject { ["version"] = version, ["data"] = JToken.FromObject(data) };
            object text = request.ToString();
            var result = m_imc.Control.CustomCommand(ref text);
            reply = JObject.Parse((string)text);
            return result;
        }

        [Fact]
        public void DiscoveryListsTheCommands()
        {
            Assert.Equal(IMC2RetParam.SUCCESS, Call("Discovery", "7", null, out var reply));
            Assert.Equal("7", (string)reply["id"]);
            var methods = reply["result"]["methods"].Select(m => (string)m["methodName"]).ToList();
            Assert.Equal(10, methods.Count);
            Assert.Contains("SetPrescription", methods);
            Assert.Equal("1.0.0", (string)reply["result"]["methods"][0]["versions"][0]);
        }

        [Fact]
        public void RequestsThatDoNotFitAreRefused()
        {
            // The fixture's server is shared, so this test sets the mode itself rather than
            // inherit whatever an earlier test left.
            m_imc.Control.IsUiMode = false;
            // A request marked jsonrpc 1.0 is refused in the returned status, and the text that
            // comes back begins as the request did.
            object text = "{\"jsonrpc\":\"1.0\",\"id\":\"1\",\"method\":\"Discovery\"}";
            Assert.Equal(IMC2RetParam.ERR_INVALID_PARAMETER, m_imc.Control.CustomCommand(ref text));
            Assert.StartsWith("{\"jsonrpc\":\"1.0\"", (string)text);

            // Setting a target is for the shown REM module only.
            Assert.Equal(IMC2RetParam.ERR_OPERATION_FAIL, Call("SetTarget", "2", new { rationale = "x" }, out _));

            // A params version other than 1.0.0 is answered with an error for the request's id.
            Assert.Equal(IMC2RetParam.SUCCESS, Call("SetPrescription", "3", new { supportedRationales = new[] { "x" } }, out var reply, "2.0.0"));
            // The status is SUCCESS, yet the reply holds error code 2 and no result: the failure
            // is reported inside the JSON-RPC reply, not through the return value.
            Assert.Equal("3", (string)reply["id"]);
            Assert.Equal(2, (int)reply["error"]["code"]);
            Assert.Null(reply["result"]);

            // Target info, like a target, needs a selected client: without one the request's id gets the error.
            Assert.Equal(IMC2RetParam.SUCCESS, Call("GetTargetInfo", "5", null, out reply));
            Assert.Equal("5", (string)reply["id"]);
            Assert.EndsWith("Client not selected", (string)reply["error"]["message"]);
        }

        [Fact]
        public void ExternalPrescriptionServesTheTargetsSentForIt()
        {
            // One rationale, three levels and two target types are offered; the reply is expected
            // to echo the levels.
            var prescription = new
            {
                supportedRationales = new[] { "FVM.FittingRationale.Own" },
                supportedLevels = new[] { 50, 65, 80 },
                supportedTargetTypes = new[] { "REAR", "InsertionGain" },
            };
            Assert.Equal(IMC2RetParam.SUCCESS, Call("SetPrescription", "4", prescription, out var reply));
            Assert.Equal(new[] { 50, 65, 80 }, reply["result"]["supportedLevels"].Select(l => (int)l));

            // Once SetPrescription succeeds, the static target manager lists the external
            // rationale as Proprietary Rationale for both REAR and REIG, and the calculator is
            // created under that display name.
            var manager = ImcExternalTargetCalculator.TargetManager;
            Assert.Equal("Proprietary Rationale", manager.GetPrescriptions(TestId.REAR).First());
            Assert.Equal("Proprietary Rationale", manager.GetSelectedPrescription(TestId.REIG));
            var calculator = manager.CreateCalculator("Proprietary Rationale");
            var updated = new List<FittingCurveType>();
            // Collects the curve types each TargetsUpdated reports; after this one batch of
            // targets only REARSpl is expected.
            calculator.TargetsUpdated += curves => updated.AddRange(curves);

            // The targets that SetTarget hands to the program's thread.
            var target = JObject.FromObject(new
            {
                rationale = "FVM.FittingRationale.Own",
                targetType = "REAR",
                targets = new[]
                {
                    new { level = 65, side = "Left", curve = new { points = new[]
                    {
                        new { Frequency = 250.0, Output = 60.0 }, new { Frequency = 1000.0, Output = 70.0 },
                        new { Frequency = 1100.0, Output = 71.0 }, new { Frequency = 4000.0, Output = 65.5 },
                    } } },
                },
            }).ToObject<ImcRpcExternalTarget>();
            // Called directly on the test thread, so the update and the TargetsUpdated event have
            // happened before the assertions below.
            ImcExternalTargetCalculator.ProcessImcTargets(target);

            Assert.Equal(FittingCurveType.REARSpl, Assert.Single(updated));
            // Only grid frequencies with a point within a twelfth of them are kept.
            Assert.Equal("250:60 1000:70 4000:65.5", Points(calculator.CalculateTarget(Earside.Left, FittingCurveType.REARSpl, 65)));
            // PeakSpl, asked at level 64, comes back as the REAR curve raised by 10 dB at each
            // frequency: 60 to 70, 70 to 80, 65.5 to 75.5.
            Assert.Equal("250:70 1000:80 4000:75.5", Points(calculator.CalculateTarget(Earside.Left, FittingCurveType.PeakSpl, 64)));
            // Only level 65 of the left ear was sent, so level 72 here and the right ear on the
            // next line both give null.
            Assert.Null(calculator.CalculateTarget(Earside.Left, FittingCurveType.REARSpl, 72));
            Assert.Null(calculator.CalculateTarget(Earside.Right, FittingCurveType.REARSpl, 65));

            // A target that is not there yet is asked for under the rationale's own name.
            Assert.Null(calculator.CalculateTarget(Earside.Right, FittingCurveType.REIG, 80));
            var request = m_imc.Sent.Last();
            Assert.Equal("RequestTarget", (string)request["method"]);
            var data = request["params"]["data"];
            Assert.Equal("FVM.FittingRationale.Own", (string)data["rationale"]);
            Assert.Equal("InsertionGain", (string)data["targetType"]);
            Assert.Equal(80, (int)data["levels"][0]);
            Assert.Equal("Right", (string)data["sides"][0]);
            Assert.Null(data["reug"]);
        }

        [Fact]
        public void InsertionGainIsAskedForWithTheUnaidedGainOfItsOwnEar()
        {
            var prescription = new { supportedRationales = new[] { "FVM.FittingRationale.Own" }, supportedLevels = new[] { 65 }, supportedTargetTypes = new[] { "InsertionGain" } };
            Assert.Equal(IMC2RetParam.SUCCESS, Call("SetPrescription", "11", prescription, out _));
            // This calculator is made from the test id rather than the display name. Each ear gets
            // its own unaided gain before a target is asked for.
            var calculator = ImcExternalTargetCalculator.TargetManager.CreateCalculator(TestId.REIG);
            calculator.SetReug(Earside.Left, new[] { new GainPoint(1000, 10), new GainPoint(2000, 12) });
            calculator.SetReug(Earside.Right, new[] { new GainPoint(1000, 20), new GainPoint(2000, 22) });

            // The left-ear request carries only the left ear's gains, 10 and 12, and not the right
            // ear's 20 and 22.
            Assert.Null(calculator.CalculateTarget(Earside.Left, FittingCurveType.REIG, 65));
            var data = m_imc.Sent.Last()["params"]["data"];
            Assert.Equal("Left", (string)data["sides"][0]);
            Assert.Equal(new[] { 10.0, 12.0 }, data["reug"]["points"].Select(p => (double)p["Output"]));
        }

        [Fact]
        public void ProbeGuideReportsTheTubeDistance()
        {
            // Set again because the server is shared with the other tests.
            m_imc.Control.IsUiMode = false;
            // Before any Start setup, the mocked core's Start returns Moq's default of false; the
            // reply then carries error code 1 while the command status stays SUCCESS.
            Assert.Equal(IMC2RetParam.SUCCESS, Call("StartProbeGuide", "6", new { side = "left" }, out var reply));
            Assert.Equal(1, (int)reply["error"]["code"]);

            Assert.Equal(IMC2RetParam.SUCCESS, Call("PrepareProbeGuide", "7", null, out reply));
            Assert.Equal(6.9, (double)reply["result"]["minDist"]);
            Assert.Equal(42.9, (double)reply["result"]["maxDist"]);
            Assert.Equal(10.0, (double)reply["result"]["properPlacementDistThreshold"]);

            Exception exception;
            // From here on Start succeeds for the left ear; exception exists only because the
            // setup expression needs a variable for Start's out argument.
            m_imc.Core.Setup(c => c.Start(out exception, false, Earside.Left)).Returns(true);
            Assert.Equal(IMC2RetParam.SUCCESS, Call("StartProbeGuide", "8", new { side = "left" }, out reply));
            // The probe response has its quarter-wave notch at 8 kHz.
            var points = new[] { 2000, 4000, 8000, 12500 }.Select(f => new ProbePoint(f, 70, f == 8000 ? 50 : 72)).ToArray();
            // Raising OnImmediateData on the mocked core stands in for the core delivering
            // measured probe data; the guide's answer is read back as the last message sent.
            m_imc.Core.Raise(c => c.OnImmediateData += null, Earside.Left, points);
            var value = m_imc.Sent.Last();
            Assert.Equal("ProbeGuideValue", (string)value["method"]);
            // 10.7 agrees with a quarter wavelength at the 8 kHz notch: about 343 m/s divided by 4
            // × 8000 Hz gives 10.7 mm. It lies above the 10.0 threshold that PrepareProbeGuide
            // reported, and placement is reported as not correct.
            Assert.Equal(10.7, (double)value["params"]["data"]["placementDist"]);
            Assert.False((bool)value["params"]["data"]["placementCorrect"]);

            Assert.Equal(IMC2RetParam.SUCCESS, Call("StopProbeGuide", "9", null, out reply));
            Assert.Equal("Left", (string)reply["result"]["side"]);
            Assert.Equal(IMC2RetParam.SUCCESS, Call("CloseProbeGuide", "10", null, out _));
            Assert.Null(m_imc.Control.ProbeGuide);
        }

        /// <summary>
        /// Formats each point as frequency:gain with the invariant culture, so 65.5 prints with a
        /// dot on any machine, and joins the points with spaces.
        /// </summary>
        private static string Points(TargetData target) =>
            string.Join(" ", target.Target.Select(p => FormattableString.Invariant($"{p.Frequency}:{p.Gain}")));
    }

    /// <summary>
    /// In the IMC server collection so that xUnit never runs it alongside ImcTests, whose shared
    /// server this test's own server would replace as the current one.
    /// </summary>
    [Collection("IMC server")]
    public class ImcMeasurementTests
    {
        [Fact]
        public void AMeasurementPlaysAtTheLevelAskedAndReportsIt()
        {
            // A ONE whose microphones hear the white noise it plays, at the level of its playback control.
            var hardware = new Mock<IHardware>();
            // Both ids are imc-one, the name the simulated device is plugged under below.
            hardware.SetupGet(h => h.Id).Returns("imc-one");
            hardware.SetupGet(h => h.HardwareId).Returns("imc-one");
            // The ONE is built over the mock and then handed back as its Device, so each refers to
            // the other.
            var one = new ONE(hardware.Object);
            hardware.SetupGet(h => h.Device).Returns(one);
            // The fixed seed gives the same noise, and so the same measured level, on every run.
            var random = new Random(1);
            var device = new CModeSwitch.Device(1024);
            // Each read returns count samples uniform within ±rms·√3, whose RMS is rms. At level
            // 65 that is 20e-6 × 10^(65/20) ≈ 0.036 Pa while playback runs, and zero otherwise.
            device.Microphones = (side, input, rate, count) =>
            {
                var playback = one.GetInterface<IPlaybackControl>();
                double rms = playback.IsPlaying ? 20e-6 * Math.Pow(10, playback.Level / 20) : 0;
                return Enumerable.Range(0, count).Select(_ => rms * Math.Sqrt(3) * (2 * random.NextDouble() - 1)).ToArray();
            };
            CModeSwitch.Plug("imc-one", device);

            var configuration = SeldavexServiceProvider.Register<IConfiguration>(Mock.Of<IConfiguration>(c => c.DataPath == Path.GetTempPath() && c.ProgramKey == "Test"));
            var settings = Mock.Of<ISettingsManager>(m => m.GetSetting<RemSettings>() == new RemSettings());
            // No dispatcher (Mono's runs no delegates): the core hands its data on at once.
            var controller = Mock.Of<IModuleController>(m => m.SettingsManager == settings && m.Configuration == configuration
                && m.CheckAccess() == true && m.GetHardware(ModuleId.Rem) == hardware.Object);
            var control = new ImcControl(controller) { IsUiMode = false };
            try
            {
                var curves = new List<(IEnumerable<MeasurementPoint> Points, MeasurementConditions Conditions)>();
                control.NewCurveReady += (points, conditions, text) => curves.Add((points, conditions));
                // The end of the measurement is signalled through this event; the wait below
                // allows up to 30 s before the test fails.
                var ended = new ManualResetEventSlim();
                control.MeasurementEnded += text => ended.Set();

                var mc = new MeasurementConditions
                {
                    Side = TSide.Left, MeasurementIdentification = TMeasurementIdentification.RealEar, SignalType = TSignalType.WhiteNoise,
                    SignalLevel = 65, SignalDuration = 0.5, MeasurementResolution = TMeasurementResolution._13_of_Octave, AveragingTime = -1,
                };
                Assert.Equal(IMC2RetParam.OK, control.SetMeasurementConditions(ref mc));
                Assert.Equal(IMC2RetParam.OK, control.StartMeasurement(0));
                Assert.True(ended.Wait(30000));

                // The last curve reported is checked; its conditions echo the 65 dB that was asked
                // for.
                var curve = curves.Last();
                Assert.Equal(65, curve.Conditions.SignalLevel);
                // 65 dB of white noise (to 22 kHz) puts 45 dB in the third octave at 1 kHz.
                Assert.InRange((double)curve.Points.Single(p => p.Frequency == 1000).Input, 43.5, 47);
            }
            finally
            {
                // Left to the finalizer, its shutdown would end whichever server is the current one then.
                GC.SuppressFinalize(control);
                // Unplugging releases the imc-one name, so later tests do not find this simulated
                // device.
                CModeSwitch.Unplug("imc-one");
            }
        }
    }
}
