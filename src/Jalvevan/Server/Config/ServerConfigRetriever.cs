/*
 * Loads the settings document from a url on a thread-pool task and hands its parts to one of two
 * callbacks. Retrieve starts the task and a coroutine on the owner, and the coroutine polls each
 * frame until the task completes, so the callbacks run on Unity's main thread. load checks the
 * optional host:port override, gets the text through read, deserializes it, checks the required
 * sections and, with an override, replaces the server list. Cancel sets the flag the coroutine
 * checks and cancels the token that the file read and HTTP GET take.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Jalvevan.Server.Config.Generated;
using Jalvevan.Util;

namespace Jalvevan.Server.Config
{
    /// <summary>
    /// Fetches and parses the server config off the main thread, then reports the result on the
    /// main thread through a coroutine on the owner. Nothing is reported after Cancel.
    /// </summary>
    public class ServerConfigRetriever
    {
        public delegate void OnSuccess(settingsClient client, settingsConfig config, settingsServers servers, settingsTraceroute traceroute, settingsPacketLoss packetloss, settingsResultUpload resultUpload);
        public delegate void OnFailure(string message);

        /// <summary>
        /// When this expires HttpClient throws a TaskCanceledException; because load is async, the
        /// task ends Canceled with no Exception, which report shows as "timed out".
        /// </summary>
        private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(30);
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(settings));

        private readonly OnSuccess onSuccess;
        private readonly OnFailure onFailure;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        /// <summary>
        /// Read by report only after the task completes, so a task that finished before Cancel
        /// still reports nothing if Cancel came before the coroutine's next frame.
        /// </summary>
        private volatile bool cancelled;

        public ServerConfigRetriever(OnSuccess onSuccess, OnFailure onFailure)
        {
            this.onSuccess = onSuccess;
            this.onFailure = onFailure;
        }

        /// <summary>
        /// Reads an http(s):// or file:// url. A non-empty serverUrl ("host:port") replaces the
        /// server list with a single server at that address.
        /// </summary>
        public void Retrieve(MonoBehaviour owner, string url, string serverUrl)
        {
            // The token source and flag are never reset, so after Cancel any later Retrieve on
            // this instance reports nothing.
            Task<settings> task = Task.Run(() => load(url, serverUrl, cancellation.Token));
            owner.StartCoroutine(report(task, url));
        }

        /// <summary>
        /// Stops any request in flight; neither callback runs afterwards.
        /// </summary>
        public void Cancel()
        {
            cancelled = true;
            cancellation.Cancel();
        }

        private IEnumerator report(Task<settings> task, string url)
        {
            // Yields at least one frame, so even a task that is already done reports on a later
            // frame, never from inside Retrieve.
            do
            {
                yield return null;
            }
            while (!task.IsCompleted);
            if (cancelled)
            {
                yield break;
            }
            // False for both faulted and canceled tasks; a canceled one reaches the else branch
            // with a null Exception.
            if (task.IsCompletedSuccessfully)
            {
                settings s = task.Result;
                onSuccess(s.client, s.config, s.servers, s.traceroute, s.packetloss, s.resultupload);
            }
            else
            {
                // GetBaseException unwraps the AggregateException to the exception load threw,
                // such as its FormatException or InvalidDataException.
                Exception e = task.Exception == null ? null : task.Exception.GetBaseException();
                onFailure("Could not load config from " + url + ": " + (e == null ? "timed out" : e.Message));
            }
        }

        private static async Task<settings> load(string url, string serverUrl, CancellationToken token)
        {
            Pair<string, int> hostPort = null;
            if (!String.IsNullOrEmpty(serverUrl))
            {
                hostPort = Url.getUrlPort(serverUrl);
                // The override is checked before anything is read, so an empty host or a port
                // outside 1..65535 fails without a request.
                if (hostPort == null || hostPort.First().Length == 0 || hostPort.Second() < 1 || hostPort.Second() > 65535)
                {
                    throw new FormatException("malformed server override '" + serverUrl + "', expected host:port");
                }
            }

            settings s;
            using (StringReader reader = new StringReader(await read(url, token)))
            {
                try
                {
                    // XmlSerializer wraps parse errors in InvalidOperationException; its inner
                    // exception has the underlying detail, so that message is used.
                    s = (settings)serializer.Deserialize(XmlReader.Create(reader));
                }
                catch (InvalidOperationException e)
                {
                    throw new InvalidDataException("bad config document: " + (e.InnerException ?? e).Message);
                }
            }
            // traceroute, packetloss and resultupload may be null and are passed on to onSuccess
            // as they are.
            if (s.client == null || s.config == null || s.config.dynamic == null || s.servers == null)
            {
                throw new InvalidDataException("config document lacks client, config, dynamic or servers");
            }

            if (hostPort != null)
            {
                // The override server borrows coordinates from the first listed server if there is
                // one, else from the client's position.
                settingsServersServer first = s.servers.server != null && s.servers.server.Length > 0 ? s.servers.server[0] : null;
                string host = hostPort.First() + ":" + hostPort.Second();
                settingsServersServer server = new settingsServersServer();
                server.id = "0";
                server.name = serverUrl;
                server.sponsor = serverUrl;
                server.lat = first != null ? first.lat : s.client.lat;
                server.lon = first != null ? first.lon : s.client.lon;
                server.host = host;
                server.url = "http://" + host + "/upload";
                s.servers.server = new settingsServersServer[] { server };
            }
            // Checked after the override, so a document listing no servers still loads when an
            // override supplies one.
            if (s.servers.server == null || s.servers.server.Length == 0)
            {
                throw new InvalidDataException("config document lists no servers");
            }
            return s;
        }

        private static async Task<string> read(string url, CancellationToken token)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                throw new FormatException("not an absolute url");
            }
            if (uri.IsFile)
            {
                return await File.ReadAllTextAsync(uri.LocalPath, token);
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                throw new NotSupportedException("unsupported scheme " + uri.Scheme);
            }

            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TIMEOUT;
                WWWUtil.SetUserAgent(client);
                using (HttpResponseMessage response = await client.GetAsync(uri, token))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // Reported by report as its message, e.g. "Could not load config from
                        // <url>: HTTP 404 Not Found".
                        throw new HttpRequestException("HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase);
                    }
                    return await response.Content.ReadAsStringAsync(token);
                }
            }
        }
    }
}
