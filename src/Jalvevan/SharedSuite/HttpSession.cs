using Jalvevan.SharedSuite.Generated;
using System.Collections.Generic;
using System.Net.Http;

namespace Jalvevan.SharedSuite
{
    /// <summary>
    /// Hands out requests that use the factory's client, each with the session's timeout.
    /// </summary>
    public class HttpSession : ISession
    {
        // List of requests made from this session
        private List<HttpRequest> httpRequests = new List<HttpRequest>();

        // Borrowed http client
        private readonly HttpClient client;

        private readonly IEventHandler eventHandler;

        private readonly long timeout;

        public HttpSession(HttpClient client, IEventHandler eventHandler, long timeout)
        {
            this.client = client;
            this.eventHandler = eventHandler;
            this.timeout = timeout;
        }

        public override IRequest createRequest()
        {
            HttpRequest request = new HttpRequest(eventHandler, client, timeout);
            httpRequests.Add(request);
            return request;
        }
    }
}
