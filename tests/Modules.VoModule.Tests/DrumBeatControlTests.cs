/*
 * Drives the image-description control against a local HTTP listener that stands in for the
 * service. Two images are sent back to back; the listener answers the first with a list and the
 * second with a server error, and the test then checks what each image holds. The control takes
 * its URL and key from the module's settings, so the module is built bare with only that property
 * set. The listener reads the second request only after it has replied to the first, so reading
 * the contexts in order checks that images go out one at a time.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using Common.Config.TestSettings.Vo;
using Common.Data.Vo;
using Common.Interfaces.Enums;
using Modules.VoModule.ViewModels;
using Modules.VoModule.ViewModels.AI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Modules.VoModule.Tests
{
    public class DrumBeatControlTests
    {
        [Fact]
        public async Task ImagesAreSentInTurnAndTheRepliesStored()
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so that
            // HttpListener can bind that port at the URL below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var settings = new VoSettings();
            settings.DrumBeatSettings.URL = $"http://localhost:{port}/";
            settings.DrumBeatSettings.APIKey = "key";
            // The module view model needs the WPF host to be built; the control reads only its settings.
            var module = (VoModuleViewModel)FormatterServices.GetUninitializedObject(typeof(VoModuleViewModel));
            // GetUninitializedObject runs no constructor, so the settings are written straight
            // into the Settings property's backing field by reflection.
            typeof(VoModuleViewModel).GetField("<Settings>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(module, settings);
            var control = new DrumBeatControl(module);

            var first = new VoImageViewModel(new VoDataImage { Image = new byte[] { 1, 2 }, Description = "drum", Earside = Earside.Left });
            var second = new VoImageViewModel(new VoDataImage { Image = new byte[] { 3 } });

            using (var server = new HttpListener())
            {
                server.Prefixes.Add(settings.DrumBeatSettings.URL);
                server.Start();
                // Both sends return before any reply arrives. The second image already shows
                // Processing while the first request is still unanswered.
                control.SendDrumBeatImage(first, "7", "42");
                control.SendDrumBeatImage(second, "7", "42");
                Assert.Equal(AIDataStatus.Processing, second.AIDataStatus);

                var context = await server.GetContextAsync();
                Assert.Equal("Bearer key", context.Request.Headers["Authorization"]);
                var request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                Assert.Equal("7", (string)request["uut_id"]);
                Assert.Equal("42", (string)request["age"]);
                Assert.Equal("drum", (string)request["description"]);
                // The image bytes travel Base64-encoded: {1, 2} is "AQI=", and {3} below is
                // "Aw==".
                Assert.Equal("AQI=", (string)request["image"]);
                // A 200 reply whose one key holds an array. Its two entries end up joined with
                // CRLF as the first image's response.
                await Reply(context, 200, "{\"DrumBeat.ai\": [\"a\", \"b\"]}");

                context = await server.GetContextAsync();
                Assert.Equal("Aw==", (string)JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd())["image"]);
                // A 500 reply: the image still ends Completed, but it holds a fixed error text
                // instead of the body.
                await Reply(context, 500, "{\"DrumBeat.ai\": \"c\"}");

                // Polls at most 100 times at 50 ms each, about five seconds, so the second reply
                // can be handled before the listener is disposed.
                for (int i = 0; i < 100 && second.AIDataStatus != AIDataStatus.Completed; i++)
                    await Task.Delay(50);
            }

            Assert.Equal(AIDataStatus.Completed, first.AIDataStatus);
            Assert.Equal("a\r\nb", first.DataImage.AIResponse);
            Assert.Equal(AIDataStatus.Completed, second.AIDataStatus);
            Assert.Equal("Issue processing DrumBeat.ai response", second.DataImage.AIResponse);
        }

        private static async Task Reply(HttpListenerContext context, int status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            // Closing the response sends it back to the control; until then the request stays
            // open.
            context.Response.Close();
        }
    }
}
