using Jalvevan.SharedSuite.Generated;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Jalvevan.SharedSuite
{
    /// <summary>
    /// A single-shot request that runs synchronously on the shared client and always reports its
    /// result through the event handler.
    /// </summary>
    class HttpRequest : IRequest
    {
        HttpClient client;
        IEventHandler eventHandler;
        HttpMethod method;
        string uri;
        string postContent;
        string postContentType;
        long timeout;

        /// <summary>
        /// The timeout, in ms, applies to this request alone; the shared client is not changed.
        /// </summary>
        public HttpRequest(IEventHandler eventHandler, HttpClient client, long timeout)
        {
            this.client = client;
            this.eventHandler = eventHandler;
            this.timeout = timeout;

            // Set the user agent for this jalvevan client
            WWWUtil.SetUserAgent(client);
        }

        /// <summary>
        /// Override for the base class definition of send(). This function performs all the necessary steps
        /// to create the HTTP request and synchronously waits for its completion or failure, then
        /// generates a call to the event handler with an HttpResponse that
        /// encapsulates the result of the http reques.
        /// </summary>
        public override void send()
        {
            using var cancellation = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout));
            try
            {
                HttpResponseMessage response = null;

                // Unless setMethod has been called, method stays null, neither branch runs, and
                // onComplete receives a null response, which HttpResponse treats as failure.
                if (method == HttpMethod.Get)
                {
                    // .Result blocks the calling thread, so this must not run on the Unity main
                    // thread. Failures arrive wrapped in an AggregateException.
                    response = client.GetAsync(uri, cancellation.Token).Result;
                }
                else if (method == HttpMethod.Post)
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, uri);
                    // StringContent needs a non-null body; setPostPayload has to come before send
                    // for POST requests.
                    request.Content = new StringContent(postContent, Encoding.UTF8, postContentType);

                    response = client.SendAsync(request, cancellation.Token).Result;
                }

                if (eventHandler != null)
                {
                    eventHandler.onComplete(getUuid(), new HttpResponse(response, null));
                }
            }
            catch (HttpRequestException e)
            {
                if (eventHandler != null)
                {
                    eventHandler.onComplete(getUuid(), new HttpResponse(null, e));
                }
            }
            catch (AggregateException ae)
            {
                // Other failures, such as a timeout cancellation, are reported as an
                // HttpRequestException that wraps them.
                HttpRequestException e = ae.InnerException as HttpRequestException;
                if (e == null)
                {
                    e = new HttpRequestException(ae.InnerException.Message, ae.InnerException);
                }
                if (eventHandler != null)
                {
                    eventHandler.onComplete(getUuid(), new HttpResponse(null, e));
                }
            }
        }

        /// <summary>
        /// Sets the URL for this request. The URL should be understandable by the implementation
        /// of the multi-platform suite.
        /// </summary>
        /// <param name="uri">the url to access to generate the request</param>
        /// <return> a boolean reflecting if the option is supported in this implementation or not.</return>
        public override bool setUrl(string uri)
        {
            this.uri = uri;
            return true;
        }

        /// <summary>
        /// Sets the method for this request (POST/GET). This function is guaranteed to be called before
        /// any other add/put/set function in case the implementation of these functions is dependent
        /// on the method.
        /// </summary>
        /// <param name="method">the type of the request to send (POST/GET)</param>
        /// <return> a boolean reflecting if the option is supported in this implementation or not.</return>
        public override bool setMethod(Method method)
        {
            this.method = method == Method.POST ? HttpMethod.Post : HttpMethod.Get;
            return true;
        }

        /// <summary>
        /// Sets the POST payload and the content-type for this request. This method is only to be
        /// invoked by the suite if the method is set to be a POST request. The function is not
        /// guaranteed to be called before any other add/put/set function. Both body and content type
        /// are guaranteed to be valid strings.
        /// </summary>
        /// <param name="body">the payload the POST request is expected to send</param>
        /// <param name="contentType">the content type of the payload the POST request is expected to send</param>
        /// <return> a boolean reflecting if the option is supported in this implementation or not.</return>
        public override bool setPostPayload(string body, string contentType)
        {
            this.postContent = body;
            this.postContentType = contentType;

            return true;
        }

        /// <summary>
        /// Sets a cap on the accepted response size. This implementation does not enforce it.
        /// </summary>
        /// <param name="maxResponseSize">maximum size of the response size</param>
        /// <return> a boolean reflecting if the option is supported in this implementation or not.</return>
        public override bool setMaxResponseSize(long maxResponseSize)
        {
            return true;
        }

        /// <summary>
        /// Override for the base class definition of isValid(). This function is used to determine if all the
        /// necessary parameters for sending an HTTP request have been set.
        /// </summary>
        /// <return> a boolean indicating if this request can be sent or not; always true here.</return>
        protected override bool isValid()
        {
            return true;
        }
    }
}
