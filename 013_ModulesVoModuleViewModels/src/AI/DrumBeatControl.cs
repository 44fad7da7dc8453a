/*
 * Queues images and posts them one at a time to the DrumBeat.ai HTTP endpoint set in the settings,
 * then writes the text answer back onto each image. SendDrumBeatImage marks an image as Processing
 * and enqueues it under a lock on the queue, then calls SendToDrumBeatTask. That method dequeues
 * only when no send is in flight, sets m_isSending, awaits SendAIData and then calls itself again
 * to drain the queue. SendAIData builds a JSON body from the base64 image bytes and the client,
 * ear-side, description and age values, posts it with a bearer key and an optional extra header,
 * and stores the answer in AIResponse. Each image's status goes from Processing to Sending to
 * Completed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Vo;
using Common.Interfaces.Enums;
using Common.SettingsUi.ViewModels;
using Modules.VoModule.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Image = System.Drawing.Image;

namespace Modules.VoModule.ViewModels.AI
{
    public class DrumBeatControl
    {
        public DrumBeatControl(VoModuleViewModel voModuleViewModel)
        {
            m_voModuleViewModel = voModuleViewModel;
        }

        private readonly VoModuleViewModel m_voModuleViewModel;

        /// <summary>
        /// One queued request: the arguments given to SendDrumBeatImage, plus Now, set when it is
        /// dequeued, and IsDone, set once its send has finished, whether it succeeded or failed.
        /// </summary>
        internal class AIImageModel
        {
            public AIImageModel(VoImageViewModel imageVM, string clientId, string age)
            {
                ImageVM = imageVM;
                ClientId = clientId;
                Age = age;
            }

            public string Age { get; internal set; }
            public string ClientId { get; internal set; }

            public VoImageViewModel ImageVM { get; set; }
            public bool IsDone { get; internal set; }
            public DateTime Now { get; internal set; }
        }

        /// <summary>
        /// Pending requests in FIFO order. The queue is also the lock object that guards both
        /// itself and the check-and-set of m_isSending.
        /// </summary>
        private readonly Queue<AIImageModel> m_aiImageQueue = new Queue<AIImageModel>();

        public DrumBeatSettings DrumBeatSettings => VoSettings?.DrumBeatSettings;
        
        public VoSettings VoSettings => m_voModuleViewModel.Settings;

        /// <summary>
        /// True while a request is in flight, so that a second call to SendToDrumBeatTask returns
        /// instead of starting a concurrent post.
        /// </summary>
        private bool m_isSending;

        /// <summary>
        /// Returns without waiting for the upload; if a send is already running, that running chain
        /// picks this image up when it reaches it.
        /// </summary>
        public void SendDrumBeatImage(VoImageViewModel image, string clientId, string age)
        {
            AIImageModel imageModel = new AIImageModel(image, clientId, age);
            lock (m_aiImageQueue)
            {
                imageModel.ImageVM.AIDataStatus = AIDataStatus.Processing;
                m_aiImageQueue.Enqueue(imageModel);
            }

           SendToDrumBeatTask();
        }

        private static string ImageToBase64(byte[] imageArray)
        {
            // Convert Image to Base64
            return Convert.ToBase64String(imageArray);
        }

        /// <summary>
        /// Gives false and null instead of throwing when the body is not a JSON object, e.g. a
        /// plain-text or HTML error page.
        /// </summary>
        private static bool TryParseJSON(string json, out JObject jObject)
        {
            try
            {
                jObject = JObject.Parse(json);
                return true;
            }
            catch
            {
                jObject = null;
                return false;
            }
        }

        private async Task SendAIData(AIImageModel imageModel)
        {
            var base64 = ImageToBase64(imageModel.ImageVM.DataImage.Image);

            var earSide = imageModel.ImageVM.Earside;
            var imgDescription = imageModel.ImageVM.DataImage.Description ?? string.Empty;
            // The anonymous type's property names become the JSON keys as written, e.g.
            // {"uut_id":…,"earside":…,"description":…,"age":…,"image":…}.
            var info = new
            {
                uut_id = imageModel.ClientId,
                earside = earSide,
                description = imgDescription,
                age = imageModel.Age,
                image = base64,
            };

            string payload = JsonConvert.SerializeObject(info);
            
            using (var handler = new HttpClientHandler())
            using (var client = new HttpClient(handler))
            {
                // Only with the setting on and a debugger attached: a certificate whose sole
                // problem is chain errors is accepted. SslPolicyErrors is a flags value, so a
                // combination such as chain errors plus a name mismatch equals neither case and is
                // still rejected.
                if (DrumBeatSettings.SelfSignedCertificate && Debugger.IsAttached)
                {
                    handler.ServerCertificateCustomValidationCallback =
                        (request, cert, chain, sslPolicyErrors) =>
                            sslPolicyErrors == SslPolicyErrors.None || sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors;
                }

                client.DefaultRequestHeaders.Accept.Add(
                    new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", DrumBeatSettings.APIKey);

                // The extra header is added only when both its key and its value are non-blank.
                if (!string.IsNullOrWhiteSpace(DrumBeatSettings.RequestHeader_Key) && !string.IsNullOrWhiteSpace(DrumBeatSettings.RequestHeader_Value))
                {
                    client.DefaultRequestHeaders.Add(DrumBeatSettings.RequestHeader_Key, DrumBeatSettings.RequestHeader_Value);
                }

                StringContent content = new StringContent(payload, Encoding.UTF8, "application/json");
                // This default stays as the result unless a non-blank DrumBeat.ai value is parsed.
                // That covers a non-success status, a body that does not parse, a missing key,
                // other token types and HttpRequestException.
                string aiResponse = "Issue processing DrumBeat.ai response";

                try
                {
                    var sendPostResponse = await client.PostAsync(DrumBeatSettings.URL, content);
                    if (sendPostResponse.IsSuccessStatusCode)
                    {
                        string apiResponse = await sendPostResponse.Content.ReadAsStringAsync();
                        string DrumBeat_ai_result = "";
                        //check to see if it is a JSON object...it should be
                        if (TryParseJSON(apiResponse, out var responseContents))
                        {
                            if (responseContents.TryGetValue("DrumBeat.ai", out var drumBeat_AiToken))
                            {
                                // An array is joined with CRLF, e.g. ["a","b"] gives "a\r\nb"; any
                                // other token type leaves the result empty, so the default text is
                                // kept.
                                switch (drumBeat_AiToken.Type)
                                {
                                    case JTokenType.Array:
                                        string[] drumBeatResults = drumBeat_AiToken.ToObject<string[]>();
                                        DrumBeat_ai_result = string.Join("\r\n", drumBeatResults);
                                        break;
                                    case JTokenType.String:
                                        DrumBeat_ai_result = drumBeat_AiToken.ToObject<string>();
                                        break;
                                }

                                if (string.IsNullOrWhiteSpace(DrumBeat_ai_result) == false)
                                {
                                    //reset the response...
                                    aiResponse = DrumBeat_ai_result;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The error body is read and discarded; aiResponse keeps its default text.
                        await sendPostResponse.Content.ReadAsStringAsync();
                    }
                }
                catch (HttpRequestException)
                {
                }

                // Reached on every path that does not throw. Exceptions other than
                // HttpRequestException, such as a TaskCanceledException from a timeout, propagate
                // to the catch in SendToDrumBeatTask.
                imageModel.ImageVM.DataImage.AIResponse = aiResponse;
            }
        }

        /// <summary>
        /// async void, so every exception is handled inside. After each image finishes, the method
        /// calls itself to take the next one, and it stops when the queue is empty or a send is
        /// already in flight.
        /// </summary>
        private async void SendToDrumBeatTask()
        {
            AIImageModel aiImage = null;
            try
            {
                lock (m_aiImageQueue)
                {
                    // The empty check, the busy check, the dequeue and the flag set all happen
                    // under one lock, so two callers cannot both dequeue.
                    if (!m_aiImageQueue.Any())
                        return;

                    if (m_isSending)
                        return;
                    aiImage = m_aiImageQueue.Dequeue();
                    aiImage.Now = DateTime.Now;
                    m_isSending = true;
                }

                if (aiImage != null)
                {
                    // Clears the earlier answer so that a stale response is not shown while the
                    // image is Sending.
                    aiImage.ImageVM.DataImage.AIResponse = null;
                    aiImage.ImageVM.AIDataStatus = AIDataStatus.Sending;

                    await SendAIData(aiImage);
                    // The flag must be cleared before the recursive call; otherwise that call
                    // would return at the busy check and the queue would stall.
                    m_isSending = false;
                    aiImage.IsDone = true;

                    aiImage.ImageVM.AIDataStatus = AIDataStatus.Completed;

                    SendToDrumBeatTask();
                }
            }
            catch (Exception)
            {
                // Clearing the flag keeps the queue moving. The failed image is marked done and
                // Completed, with the default text if it has a DataImage.
                m_isSending = false;
                if (aiImage != null)
                {
                    if (aiImage.ImageVM.DataImage != null)
                        aiImage.ImageVM.DataImage.AIResponse = "Issue processing DrumBeat.ai response";
                    aiImage.IsDone = true;
                    aiImage.ImageVM.AIDataStatus = AIDataStatus.Completed;

                    // Carries on with the next queued image after a failed send.
                    SendToDrumBeatTask();
                }
            }

        }

    }
}
