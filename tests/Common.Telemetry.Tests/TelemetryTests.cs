/*
 * Tests TelemetryBase writing to a file, and TelemetryControl.ArgConversion. The first test starts
 * telemetry, then tracks an event, a trace and an exception. It stops and disposes it and reads
 * Telemetry.log from the error log folder, where items tracked after Stop must not appear. The
 * second test checks how a mixed argument dictionary splits into numeric metrics and string
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Tests.Shared;
using Xunit;

namespace Common.Telemetry.Tests
{
    public class TelemetryTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "telemetry-" + Guid.NewGuid().ToString("N"));

        public TelemetryTests() => Directory.CreateDirectory(m_dir);

        public void Dispose() => Directory.Delete(m_dir, true);

        [Fact]
        public async Task TrackedItemsAreWrittenThroughTheFileChannelUntilStop()
        {
            var configuration = Fake<IConfiguration>.Create(new Dictionary<string, object>
            {
                ["MachineGuid"] = Guid.NewGuid(), ["ProgramKey"] = "Studio", ["CompanyName"] = "Co",
                ["ReleaseChannel"] = ReleaseChannel.Beta, ["ErrorLogPath"] = m_dir,
            });
            // The endpoints are under the reserved .invalid domain, which never resolves; the File
            // write type sends items to the log file instead.
            var telemetry = new TelemetryBase(configuration, new TelemetrySettings
            {
                IsEnabled = true, WriteType = TelemetrySettings.TelemetryWriteType.File, InstrumentationKey = Guid.NewGuid().ToString(),
                IngestionEndpoint = "https://ingestion.invalid/", LiveEndpoint = "https://live.invalid/", ApplicationId = "app",
            });
            await telemetry.Start();
            telemetry.Track(TelemetryType.Event, "Open", new Dictionary<string, string> { ["File"] = "a.json" }, new Dictionary<string, double> { ["Size"] = 12 });
            // SeverityLevel 3.9 appears as 3 in the log, so it is cut to an integer, not rounded.
            telemetry.Track(TelemetryType.Trace, "Note", null, new Dictionary<string, double> { ["SeverityLevel"] = 3.9 });
            // Both the properties and the exception's Data carry a Where key; the check below
            // requires the Data value to reach the log.
            telemetry.Track(TelemetryType.Exception, properties: new Dictionary<string, string> { ["Where"] = "caller" },
                            exception: new InvalidOperationException("boom") { Data = { ["Where"] = "data" } });
            telemetry.Stop();
            telemetry.Track(TelemetryType.Event, "AfterStop");
            telemetry.Dispose();

            string log = File.ReadAllText(Path.Combine(m_dir, "Telemetry.log"));
            Assert.Contains("\"File\":\"a.json\"", log);
            Assert.Contains("\"Size\":12", log);
            Assert.Contains("\"SeverityLevel\":3", log);
            Assert.Contains("boom", log);
            Assert.Contains("\"Where\":\"data\"", log);
            // ReleaseChannel comes from the configuration and is written as its enum name.
            Assert.Contains("\"ReleaseChannel\":\"Beta\"", log);
            Assert.DoesNotContain("AfterStop", log);
        }

        [Fact]
        public void ArgumentsSplitIntoMetricsAndReadableText()
        {
            var parameters = new Dictionary<string, string>();
            Dictionary<string, double> metrics = null;
            // metrics is passed by ref as null, so ArgConversion has to create the dictionary when
            // it adds the first metric.
            TelemetryControl.ArgConversion(new Dictionary<string, object>
            {
                ["Level"] = 65.5f, ["Side"] = Earside.Left, ["On"] = true, ["None"] = null,
                ["When"] = new DateTime(2000, 1, 2, 3, 4, 5), ["Point"] = new { Side = Earside.Right, Id = 7 },
            }, parameters, ref metrics);

            // Only the float becomes a metric, 65.5. The enum and the bool become text, and the
            // null entry is dropped. The DateTime is written as yyyy-MM-dd HH:mm:ssZ, and the
            // anonymous object as JSON with its enum as a name.
            Assert.Equal(65.5, metrics["Level"]);
            Assert.Single(metrics);
            Assert.Equal("Left", parameters["Side"]);
            Assert.Equal("True", parameters["On"]);
            Assert.Equal("2000-01-02 03:04:05Z", parameters["When"]);
            Assert.Contains("\"Side\": \"Right\"", parameters["Point"]);
            Assert.False(parameters.ContainsKey("None"));
        }
    }
}
