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

        // Default http client
        private HttpClient client = new HttpClient();

        /// <summary>
        /// The client is shared by every request and session this factory makes, and each call
        /// resets its Timeout. HttpClient throws if Timeout is changed after its first request has
        /// started, so call this only before any sends.
        /// </summary>
        public override Jalvevan.SharedSuite.Generated.IRequest createRequest(Jalvevan.SharedSuite.Generated.IEventHandler eventHandler, long timeout)
        {
            // if creating requests outside of an httpSession
            // need to explicitly set the timeout, if inside a http session
            // then it would use the borrowed client from there
            client.Timeout = TimeSpan.FromMilliseconds(timeout);

            HttpRequest request = new HttpRequest(eventHandler, client, timeout);
            httpRequests.Add(request);
            return request;
        }

        public override Jalvevan.SharedSuite.Generated.ISession createSession(Jalvevan.SharedSuite.Generated.IEventHandler eventHandler, long timeout)
        {
            // if creating HttpSessions, set a global timeout for requests from this sesion
            client.Timeout = TimeSpan.FromMilliseconds(timeout);

            HttpSession httpSession = new HttpSession(client, eventHandler, timeout);
            httpSessions.Add(httpSession);
            return httpSession;
        }
    }
}
