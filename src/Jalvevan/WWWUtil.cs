using System.Net.Http;

namespace Jalvevan
{
    /// <summary>
    /// Helpers for the app's HTTP clients.
    /// </summary>
    public static class WWWUtil
    {
        public const string USER_AGENT = "Jalvevan/" + AppVersion.VERSION + " (Windows desktop)";

        /// <summary>
        /// Gives the client the app's User-Agent, once; later calls on the same client do nothing.
        /// </summary>
        public static void SetUserAgent(HttpClient client)
        {
            lock (client)
            {
                if (client.DefaultRequestHeaders.UserAgent.Count == 0)
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd(USER_AGENT);
                }
            }
        }
    }
}
