/*
 * Turns each completed JSONResult into one JSON object and sends it over HTTP. The constructor
 * subscribes upload to ResultReady, so an instance uploads only results posted after it exists.
 * upload checks the config and builds the body on the posting thread, then does the POST on a
 * thread-pool task. createBody parses each stored section text back into JSON, so sections nest as
 * objects rather than as quoted strings.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Jalvevan.Server.Config.Generated;
using Jalvevan.Store.DataModel;
using Prime31.MessageKit;

namespace Jalvevan
{
    /// <summary>
    /// Uploads each finished result: on ResultReady it POSTs the result as one JSON object to the
    /// config's result upload url, then posts 61 with the result on success or 60 with the error
    /// text on failure.
    /// </summary>
    public class ResultUploader
    {
        public ResultUploader()
        {
            // Each instance adds its own observer for ResultReady.
            MessageKit<JSONResult>.addObserver((int)Notifications.ResultReady, upload);
        }

        private void upload(JSONResult result)
        {
            settingsResultUpload config = GlobalTestConfiguration.Instance.GetResultUploadConfig();
            // A missing upload section or an empty url is reported as 60 at once, on the posting
            // thread, and nothing is sent.
            if (config == null || String.IsNullOrEmpty(config.url))
            {
                MessageKit<string>.post(60, "No result upload url");
                return;
            }

            // Body and url are captured before the task starts, so the task never reads the result
            // or the config itself.
            string body = createBody(result).Print(false);
            string url = config.url;
            Task.Run(async () =>
            {
                string error = null;
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        WWWUtil.SetUserAgent(client);
                        using (HttpResponseMessage response = await client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json")))
                        {
                            // A non-2xx status becomes an error text such as "HTTP 503 Service
                            // Unavailable"; a request that throws falls into the catch and reports
                            // its message.
                            if (!response.IsSuccessStatusCode)
                            {
                                error = "HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }

                // Both posts run on the thread-pool thread, so observers of 60 and 61 are called
                // off Unity's main thread.
                if (error == null)
                {
                    MessageKit<JSONResult>.post(61, result);
                }
                else
                {
                    MessageKit<string>.post(60, error);
                }
            });
        }

        /// <summary>
        /// The guid and every stored section, each parsed back from its JSON text.
        /// </summary>
        private static JSONObject createBody(JSONResult result)
        {
            JSONObject body = new JSONObject();
            body.AddField("guid", result.Guid);
            addSection(body, "app", result.App);
            addSection(body, "device", result.Device);
            addSection(body, "user", result.User);
            addSection(body, "config", result.Config);
            addSection(body, "start", result.Start);
            addSection(body, "end", result.End);
            addSection(body, "latency", result.Latency);
            addSection(body, "download", result.Download);
            addSection(body, "upload", result.Upload);
            addSection(body, "packetLoss", result.PacketLoss);
            addSection(body, "exceptions", result.Exceptions);
            return body;
        }

        private static void addSection(JSONObject body, string name, string section)
        {
            // A null section is left out of the body; a non-null one must be JSON text, since it
            // is parsed here.
            if (section != null)
            {
                body.AddField(name, new JSONObject(section));
            }
        }
    }
}
