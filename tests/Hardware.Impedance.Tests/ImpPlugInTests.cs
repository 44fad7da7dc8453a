/*
 * Tests three impedance plug-ins: the MT10v2 and EasyTymp file imports, and the Titan web API
 * client. Each test gets its own temporary folder, deleted on Dispose, and records the plug-in's
 * events in one shared list through Watch. The Titan tests stand in for the instrument service
 * with an HttpListener on a free loopback port. They check the request path and Authorization
 * header, the parsed XML of each test, and that the notification hook keeps answering after bad
 * notifications or a throwing handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Hardware.Impedance.EasyTymp;
using Hardware.Impedance.MT10v2;
using Impedance.Titan;
using Impedance.Titan.InstrumentData;
using Newtonsoft.Json;
using Tests.Shared;
using Xunit;

namespace Hardware.Impedance.Tests
{
    // No licence key exists here, so the imports stop at the check: the tests show what each
    // plug-in reads before it.
    [Collection("SuiteProps")]
    public class ImpPlugInTests : IDisposable
    {
        /// <summary>
        /// Each test instance creates its own uniquely named folder, so files from different tests
        /// never meet, and Dispose removes it with everything inside.
        /// </summary>
        private readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "imp-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Events arrive here in the order they are raised, and the asserts compare the whole list,
        /// so any extra or missing event fails a test.
        /// </summary>
        private readonly List<string> m_events = new List<string>();

        public void Dispose() => Directory.Delete(m_dir, true);

        /// <summary>
        /// Subscribing before LoadFile captures events raised during the load. Curve and reflex
        /// events record only their kind, not their data.
        /// </summary>
        private T Watch<T>(T source) where T : BaseImpSource
        {
            source.Error += m_events.Add;
            source.NewTympCurveReady += (side, curve, time) => m_events.Add("tymp");
            source.NewReflexLineReady += (side, line, time) => m_events.Add("reflex");
            return source;
        }

        [Fact]
        public void Mt10v2RecordGivesTheSerialThatItsLicenceIsCheckedFor()
        {
            // The fake configuration is set before the source is built, with DataPath pointing at
            // the test folder.
            SuiteProps.Configuration = Fake<IConfiguration>.Create(new Dictionary<string, object> { ["DataPath"] = m_dir });
            // The buffer is sized to the marshalled Record, so the file holds exactly one record,
            // and every byte that isn't written stays zero.
            var bytes = new byte[Marshal.SizeOf(typeof(Record))];
            // UTF-16 takes two bytes per character, so the six characters fill bytes 2 to 13.
            Encoding.Unicode.GetBytes("MT4711").CopyTo(bytes, 2); // after the format version
            var path = Path.Combine(m_dir, "1.apx");
            File.WriteAllBytes(path, bytes);

            var source = Watch(new MT10v2ImpSource());
            source.LoadFile(path);

            Assert.Equal("MT4711", source.Serial);
            // The serial is set even though the load ends in one licence error and no curve
            // events.
            Assert.Equal(new[] { "License failed" }, m_events);
        }

        [Fact]
        public void EasyTympTakesOnlyItsExportAndNotWithoutALicensedDevice()
        {
            var source = Watch(new EasyTympImpSource());
            // Both files get the same content, so only the name differs. A single error in total
            // shows that Other.xml was passed over without raising any event.
            foreach (var name in new[] { "Other.xml", "EasyTymp.xml" })
            {
                File.WriteAllText(Path.Combine(m_dir, name), "<Export><Measurements /></Export>");
                source.LoadFile(Path.Combine(m_dir, name));
            }

            Assert.Equal(new[] { "License error" }, m_events);
        }

        [Fact]
        public async Task TitanTestsAreFetchedFromTheInstrumentServiceAndTheirXmlRead()
        {
            const string tymp = "<Test xmlns='urn:titan'><TestName>TYMP</TestName><Data><RecordedData><Measured><EarSide>Left</EarSide>" +
                "<Volume>1.2</Volume><IsValidVolume>true</IsValidVolume><Measurement><XYZData><X>-200</X><Y>1.5</Y><Z>90</Z></XYZData></Measurement>" +
                "</Measured></RecordedData></Data></Test>";
            const string reflex = "<t:Test xmlns:t='urn:titan'><t:TestName>Reflex</t:TestName><t:Data><t:RecordedData><t:Measured><t:EarSide>Right</t:EarSide>" +
                "<t:Stimulus>_2_kHz</t:Stimulus><t:Output>Contra</t:Output><t:ProbeToneFrequency>_226_Hz</t:ProbeToneFrequency>" +
                "</t:Measured></t:RecordedData></t:Data></t:Test>";
            // Each XML string becomes the Data bytes of a Test, and the JSON array is the response
            // body. One string uses a default namespace and the other a prefix, so the reader must
            // match on the namespace alone.
            var body = JsonConvert.SerializeObject(new[] { tymp, reflex }.Select(x => new Test { Data = Encoding.UTF8.GetBytes(x) }));

            // Binding to port 0 lets the system pick a free port. The socket is stopped at once so
            // that HttpListener can take that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            // Serves exactly one request on a background thread. GetContext blocks until the
            // request comes, and the returned path and header are checked after the client
            // finishes.
            var served = Task.Run(() =>
            {
                var context = listener.GetContext();
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                return context.Request.Url.AbsolutePath + " " + context.Request.Headers["Authorization"];
            });

            List<TestData> tests;
            using (var client = new WebApiClient { ApiPort = port })
                tests = (await client.GetInstrumentSessionTestsAsync(1, 2, 3)).Select(t => TestData.Deserialize(t.Data)).ToList();
            listener.Close();

            Assert.Equal("/instruments/1/patients/2/sessions/3/tests ApiKey Public", await served);
            // The indexes rely on the service's order being kept: the tymp test first, then the
            // reflex test.
            var tympMeasured = tests[0].TympTest.Data.RecordedData.Measured.Single();
            Assert.Equal(Earside.Left, tympMeasured.EarSide.ToEarside());
            Assert.Equal(1.2, tympMeasured.Volume);
            Assert.Equal(90, tympMeasured.Measurement.Single().Z);
            var reflexMeasured = tests[1].ReflexTest.Data.RecordedData.Measured.Single();
            Assert.Equal(Earside.Right, reflexMeasured.EarSide.ToEarside());
            Assert.Equal(ImpOutputType.Contra, reflexMeasured.Output.ToOutputType());
            // Traced through FixFrequency, the names _2_kHz and _226_Hz give 2000 and 226.
            Assert.Equal(new[] { 2000, 226 }, new[] { reflexMeasured.Stimulus.FixFrequency(), reflexMeasured.ProbeToneFrequency.FixFrequency() });
        }

        [Fact]
        public async Task TitanHookKeepsListeningAfterABadNotificationOrAThrowingHandler()
        {
            // Uses the same bind-and-release step as above to find a free port, called once for
            // the service and once for the hook.
            int FreePort()
            {
                var socket = new TcpListener(IPAddress.Loopback, 0);
                socket.Start();
                int free = ((IPEndPoint)socket.LocalEndpoint).Port;
                socket.Stop();
                return free;
            }
            int servicePort = FreePort(), hookPort = FreePort();
            var service = new HttpListener();
            service.Prefixes.Add($"http://localhost:{servicePort}/");
            service.Start();
            // The service answers only the registration request, with an empty response.
            var served = Task.Run(() => service.GetContext().Response.Close());

            var newData = new TaskCompletionSource<bool>();
            using (var client = new WebApiClient { ApiPort = servicePort })
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
            {
                // The handler throws on a printer report to check that the hook survives a failing
                // subscriber. The null-conditional lets a null notification pass through.
                client.NotificationReceived += (s, n) =>
                {
                    if (n?.Type == Notification.NotificationType.NewPrinterReport) throw new InvalidOperationException();
                    if (n?.Type == Notification.NotificationType.NewData) newData.TrySetResult(true);
                };
                // Registration passes the hook's own port to the service, and the call returns
                // true here once the service has answered.
                Assert.True(await client.RegisterHookAsync(hookPort));
                await served;
                service.Close();

                Task<HttpResponseMessage> Post(string body) =>
                    http.PostAsync($"http://localhost:{hookPort}/", new StringContent(body));
                // Retries every 50 ms while the hook's listener starts. Once i reaches 100, the
                // filter no longer matches and the exception fails the test.
                for (int i = 0; ; i++) // the listener starts in the background
                {
                    try { await Post("{\"Type\":0}"); break; }
                    catch (HttpRequestException) when (i < 100) { await Task.Delay(50); }
                }
                // A truncated JSON body, an empty body and two typed notifications must each get
                // 200. Because the last post comes after the bad ones, its success shows the
                // listener is still running.
                foreach (var body in new[] { "{", "", "{\"Type\":2}", "{\"Type\":1}" })
                    Assert.Equal(HttpStatusCode.OK, (await Post(body)).StatusCode);
                // WhenAny returns the newData task only if a NewData notification reached the
                // handler within five seconds.
                Assert.Same(newData.Task, await Task.WhenAny(newData.Task, Task.Delay(5000)));
            }
        }
    }
}
