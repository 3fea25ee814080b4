// Stand-in for the native network test library: a session holds the test servers, the suite and
// the app's HTTP factory, through which every transfer of the library goes.
using System;
using System.Collections.Concurrent;

namespace Jalvevan.SharedSuite.Generated
{
    public class Session
    {
        /// <summary>
        /// The timeout of every request, in ms.
        /// </summary>
        internal const long RequestTimeoutMs = 10000;

        private readonly IFactory factory;
        private readonly ResponseHandler handler = new ResponseHandler();
        private readonly object sessionLock = new object();
        private ISession httpSession;
        private VectorServerConfig servers = new VectorServerConfig();
        private ThreadFactory threadFactory = new ThreadFactory();
        private SuiteClock clock = new SuiteClock(ThroughputClockType.Clock_Monotonic, new SystemClock());

        public Session(IFactory factory)
        {
            this.factory = factory;
            suite = new Suite(this);
        }

        public Suite suite { get; private set; }

        public void setServers(VectorServerConfig servers)
        {
            this.servers = servers ?? new VectorServerConfig();
        }

        public void setThreadFactory(ThreadFactory threadFactory)
        {
            this.threadFactory = threadFactory;
        }

        public void setClock(SuiteClock clock)
        {
            this.clock = clock;
        }

        internal VectorServerConfig getServers()
        {
            return servers;
        }

        internal ThreadFactory getThreadFactory()
        {
            return threadFactory;
        }

        internal SuiteClock getClock()
        {
            return clock;
        }

        /// <summary>
        /// Sends one request, made by the session's one ISession (created on first use). Returns
        /// the round trip in µs, or -1 and the error when the request failed or its send threw.
        /// </summary>
        internal long send(Method method, string url, string payload, out Error error)
        {
            IRequest request;
            try
            {
                lock (sessionLock)
                {
                    if (httpSession == null)
                    {
                        httpSession = factory.createSession(handler, RequestTimeoutMs);
                    }
                    request = httpSession.createRequest();
                }
                request.setMethod(method);
                request.setUrl(url);
                if (payload != null)
                {
                    request.setPostPayload(payload, "application/octet-stream");
                }
            }
            catch (Exception e)
            {
                error = new Error(-1, describe(e));
                return -1;
            }

            long start = clock.nowMicros();
            try
            {
                request.send();
            }
            catch (Exception e)
            {
                handler.take(request.getUuid());
                error = new Error(-1, describe(e));
                return -1;
            }
            long elapsed = clock.nowMicros() - start;

            IResponse response = handler.take(request.getUuid());
            if (response == null)
            {
                error = new Error(-1, "no response");
                return -1;
            }
            if (!response.success())
            {
                error = response.error();
                if (error == null || error.code == 0)
                {
                    error = new Error(response.responseCode(), "request failed: " + url);
                }
                return -1;
            }
            error = null;
            return elapsed;
        }

        private static string describe(Exception e)
        {
            while ((e is AggregateException || e.Message.Length == 0) && e.InnerException != null)
            {
                e = e.InnerException;
            }
            return e.Message;
        }

        /// <summary>
        /// Keeps each response until the request that sent it takes it.
        /// </summary>
        private sealed class ResponseHandler : IEventHandler
        {
            private readonly ConcurrentDictionary<string, IResponse> responses = new ConcurrentDictionary<string, IResponse>();

            public override void onComplete(string uuid, IResponse response)
            {
                if (uuid != null)
                {
                    responses[uuid] = response;
                }
            }

            internal IResponse take(string uuid)
            {
                IResponse response;
                responses.TryRemove(uuid, out response);
                return response;
            }
        }
    }
}
