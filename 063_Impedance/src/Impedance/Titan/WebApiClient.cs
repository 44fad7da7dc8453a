/*
 * Talks to an HTTP API on localhost at ApiPort, mapping each operation onto one GET, POST or
 * DELETE and turning JSON bodies into model lists. Every request goes through the HttpClient
 * property, which builds one client on first use with the base address and Authorization header.
 * ApiPort and ApiKey must therefore be set before the first call. Most readers return null on a
 * non-success status, and only GetRegisteredApplicationsAsync and GetInstrumentsAsync also swallow
 * exceptions. RegisterHookAsync asks the API to post notifications to a local port, then listens
 * there on a background task and raises the three events.
 */
using Impedance.Titan.InstrumentData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using ApplicationData = Impedance.Titan.ApplicationData;

namespace Impedance.Titan
{
    public class WebApiClient : IDisposable
    {
        #region members

        /// <summary>
        /// Null until the HttpClient property builds it and again after Dispose, so a request after
        /// Dispose builds a new client.
        /// </summary>
        private HttpClient m_httpClient;
        #endregion

        #region properties

        /// <summary>
        /// Read only when the client is built, so changing ApiPort or ApiKey later has no effect
        /// until Dispose clears the cached client.
        /// </summary>
        public int ApiPort { get; set; } = 47294;
        public string ApiKey { get; set; } = "ApiKey Public";

        #endregion

        #region constructors

        /// <summary>
        /// Class constructor
        /// </summary>
        public WebApiClient()
        {
        }

        #endregion

        /// <summary>
        /// Returns null both on a non-success status and on any exception, including connection and
        /// deserialization failures, so callers cannot tell those apart.
        /// </summary>
        public async Task<IList<Application>> GetRegisteredApplicationsAsync()
        {
            try
            {
                HttpResponseMessage response = await HttpClient.GetAsync("applications/");
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                return (await response.Content.ReadAsAsync<IEnumerable<Application>>()).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<IList<Instrument>> GetInstrumentsAsync()
        {
            try
            {
                HttpResponseMessage response = await HttpClient.GetAsync("instruments/");
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                return (await response.Content.ReadAsAsync<IEnumerable<Instrument>>()).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true as soon as the API accepts the registration, before the background listener
        /// has started. The listener uses the same port, so the prefix matches the port the API was
        /// told to post to.
        /// </summary>
        public async Task<bool> RegisterHookAsync(int port)
        {
            HttpResponseMessage response = await HttpClient.PostAsync(string.Format("hooks?portNumber={0}", port), null);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            // The task is not awaited or stored; the loop never exits.
            Task.Run(async () =>
            {
                HttpListener http = new HttpListener();
                http.Prefixes.Add(string.Format("http://localhost:{0}/", port));
                http.Start();

                while (true)
                {
                    // GetContext blocks this thread-pool thread until the next request arrives, so
                    // notifications are handled one at a time.
                    HttpListenerContext context = http.GetContext();
                    try
                    {
                        HttpListenerRequest request = context.Request;
                        string body;

                        using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
                        {
                            body = reader.ReadToEnd();
                        }

                        var notification = JsonConvert.DeserializeObject<Notification>(body);
                        // The reply is sent and closed before any handler runs, so the API is not
                        // kept waiting by slow subscribers.
                        context.Response.StatusCode = 200;
                        context.Response.OutputStream.Close();

                        // Events are raised on the listener thread, not on the caller's thread,
                        // and NotificationReceived fires for every parsed notification before the
                        // typed events.
                        NotificationReceived?.Invoke(this, notification);
                        if (notification.Type == Notification.NotificationType.ConnectionLost)
                        {
                            // Only a JObject payload is turned into an Instrument; any other
                            // payload shape raises no typed event.
                            if (notification.Payload is Newtonsoft.Json.Linq.JObject)
                            {
                                var instrument = (notification.Payload as Newtonsoft.Json.Linq.JObject)?.ToObject<Instrument>();
                                ConnectionLost?.Invoke(this, instrument);
                            }
                        }
                        else if (notification.Type == Notification.NotificationType.InstrumentSessionSaved)
                        {
                            if (notification.Payload is Newtonsoft.Json.Linq.JObject)
                            {
                                var instrument = (notification.Payload as Newtonsoft.Json.Linq.JObject)?.ToObject<Instrument>();
                                SessionSaved?.Invoke(this, instrument);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A malformed notification or a throwing handler ends only this request:
                        // it is answered if it was not yet, and listening goes on.
                        context.Response.OutputStream.Close();
                    }
                }
            });

            return true;
        }

        public event EventHandler<Notification> NotificationReceived;
        public event EventHandler<Instrument> ConnectionLost;
        public event EventHandler<Instrument> SessionSaved;

        /// <summary>
        /// Returns whether the API accepted removal of the hook at this index.
        /// </summary>
        public async Task<bool> UnregisterHookAsync(int index)
        {
            HttpResponseMessage response = await HttpClient.DeleteAsync(string.Format("hooks/{0}", index));
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// The response status is ignored; only transport failures surface, as exceptions.
        /// </summary>
        public async Task SetPatientAsync(ApplicationData.Patient patient)
        {
            var json = JsonConvert.SerializeObject(patient);
            await HttpClient.PostAsync("patient/", new StringContent(json, Encoding.UTF8, "application/json"));
        }

        private HttpClient HttpClient
        {
            get
            {
                if (m_httpClient != null)
                {
                    return m_httpClient;
                }

                // The trailing slash matters, because relative paths such as "applications/" are
                // resolved under this base address.
                string url = string.Format("http://localhost:{0}/", ApiPort);

                m_httpClient = new HttpClient	// *** HttpClient() fills up. You must reuse an instance.	
                {
                    BaseAddress = new Uri(url),
                };
                
                // The whole ApiKey string, by default the scheme ApiKey with parameter Public,
                // becomes the Authorization header on every request.
                m_httpClient.DefaultRequestHeaders.Add("Authorization", ApiKey);
                return m_httpClient;
            }
        }

        /// <summary>
        /// Returns the raw body bytes, or null on a non-success status; network errors propagate to
        /// the caller.
        /// </summary>
        public async Task<byte[]> GetBinarySessionDataAsync(int id)
        {
            HttpResponseMessage response = await HttpClient.GetAsync(string.Format("sessions/{0}", id));
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return await response.Content.ReadAsByteArrayAsync();
        }

        /// <summary>
        /// Same status handling as above, but the body is read as a list of Test objects.
        /// </summary>
        public async Task<List<Test>> GetTestDataAsync(int id)
        {
            HttpResponseMessage response = await HttpClient.GetAsync(string.Format("sessions/{0}/tests", id));
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return (await response.Content.ReadAsAsync<IEnumerable<Test>>()).ToList();
        }

        public async Task<byte[]> GetImageAsync(int id)
        {
            HttpResponseMessage response = await HttpClient.GetAsync(string.Format("sessions/{0}/image", id));
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<byte[]> GetReportAsync(int id)
        {
            HttpResponseMessage response = await HttpClient.GetAsync(string.Format("sessions/{0}/report", id));
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return await response.Content.ReadAsByteArrayAsync();
        }

        /// <summary>
        /// Uses the printout resource rather than sessions; DeletePrintoutReportAsync targets the
        /// same id.
        /// </summary>
        public async Task<byte[]> GetPrintoutReportAsync(int id)
        {
            HttpResponseMessage response = await HttpClient.GetAsync(string.Format("printout/{0}/report", id));
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return await response.Content.ReadAsByteArrayAsync();
        }

        /// <summary>
        /// Neither delete checks the response status, so only transport failures surface, as
        /// exceptions.
        /// </summary>
        public async Task DeletePrintoutReportAsync(int id)
        {
            await HttpClient.DeleteAsync(string.Format("printout/{0}", id));
        }

        public async Task DeleteSessionAsync(int id)
        {
            await HttpClient.DeleteAsync(string.Format("sessions/{0}", id));
        }

        public async Task<IList<ApplicationData.Session>> GetSessionsAsync()
        {
            HttpResponseMessage response = await HttpClient.GetAsync("sessions/");
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return (await response.Content.ReadAsAsync<IEnumerable<ApplicationData.Session>>()).ToList();
        }

        /// <summary>
        /// Unlike the other calls, a non-success status here throws, with the API's response body
        /// as the message.
        /// </summary>
        public async Task ConnectToInstrumentAsync(int instrumentIndex)
        {
            HttpResponseMessage response = await HttpClient.PostAsync(string.Format("instruments/{0}/connect", instrumentIndex), null);
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(await response.Content.ReadAsStringAsync());
            }
        }

        public async Task DisconnectFromInstrumentAsync(int instrumentIndex)
        {
            await HttpClient.PostAsync(string.Format("instruments/{0}/disconnect", instrumentIndex), null);
        }

        /// <summary>
        /// Patient here is InstrumentData.Patient, whose Index is the patientIndex used by the
        /// calls below.
        /// </summary>
        public async Task<IEnumerable<Patient>> GetInstrumentPatientsAsync(int instrumentIndex)
        {
            HttpResponseMessage response = await HttpClient.GetAsync(string.Format("instruments/{0}/patients", instrumentIndex));
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return (await response.Content.ReadAsAsync<IEnumerable<Patient>>()).ToList();
        }

        public async Task<IEnumerable<InstrumentData.Session>> GetInstrumentSessionsAsync(int instrumentIndex, int patientIndex)
        {
            HttpResponseMessage response = await HttpClient.GetAsync(string.Format("instruments/{0}/patients/{1}/sessions", instrumentIndex, patientIndex));
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return (await response.Content.ReadAsAsync<IEnumerable<InstrumentData.Session>>()).ToList();
        }

        public async Task<IEnumerable<Test>> GetInstrumentSessionTestsAsync(int instrumentIndex, int patientIndex, int sessionIndex)
        {
            HttpResponseMessage response = await HttpClient.GetAsync(string.Format("instruments/{0}/patients/{1}/sessions/{2}/tests", instrumentIndex, patientIndex, sessionIndex));
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return (await response.Content.ReadAsAsync<IEnumerable<Test>>()).ToList();
        }

        /// <summary>
        /// Posts an instrument-side Patient as JSON; the response status is ignored.
        /// </summary>
        public async Task AddInstrumentPatientAsync(int instrumentIndex, Patient patient)
        {
            var json = JsonConvert.SerializeObject(patient);
            await HttpClient.PostAsync(string.Format("instruments/{0}/patients/", instrumentIndex), new StringContent(json, Encoding.UTF8, "application/json"));
        }

        /// <summary>
        /// Removes one patient from the instrument's list; the response status is ignored.
        /// </summary>
        public async Task DeletePatientSync(int instrumentIndex, int patientIndex)
        {
            await HttpClient.DeleteAsync(string.Format("instruments/{0}/patients/{1}", instrumentIndex, patientIndex));
        }

        /// <summary>
        /// Deletes the patient resource that SetPatientAsync posts to.
        /// </summary>
        public async Task DeletePatientAsync()
        {
            await HttpClient.DeleteAsync("patient");
        }

        /// <summary>
        /// There is no status check here: the response body always goes to ReadAsAsync, and the
        /// result is not copied into a list.
        /// </summary>
        public async Task<IEnumerable<Test>> ReadSessionFromMemory(int instrumentIndex)
        {
            HttpResponseMessage response = await HttpClient.GetAsync(string.Format("instruments/{0}/memory", instrumentIndex));
            return await response.Content.ReadAsAsync<IEnumerable<Test>>();
        }

        /// <summary>
        /// Returns the XML re-indented by XDocument.ToString, or the decoded text unchanged when it
        /// does not parse; null data throws from GetString.
        /// </summary>
        public string FormatXml(byte[] data)
        {
            string original = Encoding.UTF8.GetString(data);
            try
            {
                return XDocument.Parse(original).ToString();
            }
            catch
            {
                // do nothing we simply return unformatted data
            }

            return original;
        }

        /// <summary>
        /// Only the HTTP client is released, and setting the field to null lets the property build
        /// a new one on the next request.
        /// </summary>
        public void Dispose()
        {
            if (m_httpClient != null)
            {
                m_httpClient.Dispose();
                m_httpClient = null;
            }
        }
    }
}
