using Jalvevan.SharedSuite.Generated;
using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;

namespace Jalvevan.SharedSuite
{
    // HttpFactory provides HttpRequests and HttpSessions

    // Suite Session take factories as their constructor arguments
    // IFactory is implemented concretely for the different platforms
    class HttpFactory : IFactory
    {
        // Requests and sessions created by this factory
        private List<HttpRequest> httpRequests = new List<HttpRequest>();
        /// <summary>
        /// The created requests and sessions are kept in these lists for the factory's lifetime and
        /// are never removed.
        /// </summary>
        private List<HttpSession> httpSessions = new List<HttpSession>();

        // Default http client; its own Timeout is never set, each request applies its timeout
        private HttpClient client = new HttpClient() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// The client is shared by every request and session this factory makes; the request gets
        /// this timeout as its own.
        /// </summary>
        public override Jalvevan.SharedSuite.Generated.IRequest createRequest(Jalvevan.SharedSuite.Generated.IEventHandler eventHandler, long timeout)
        {
            HttpRequest request = new HttpRequest(eventHandler, client, timeout);
            httpRequests.Add(request);
            return request;
        }

        public override Jalvevan.SharedSuite.Generated.ISession createSession(Jalvevan.SharedSuite.Generated.IEventHandler eventHandler, long timeout)
        {
            // the session hands this timeout to each request it creates
            HttpSession httpSession = new HttpSession(client, eventHandler, timeout);
            httpSessions.Add(httpSession);
            return httpSession;
        }
    }
}
