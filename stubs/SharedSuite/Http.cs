// Stand-in for the native network test library: the HTTP interfaces through which the app gives
// the library its transport (the app's HttpFactory, HttpSession, HttpRequest, HttpResponse).
using System;

namespace Jalvevan.SharedSuite.Generated
{
    public enum Method
    {
        GET,
        POST
    }

    /// <summary>
    /// A result code and its description; code 0 means no error.
    /// </summary>
    public class Error
    {
        public int code;
        public string description;

        public Error() : this(0, "")
        {
        }

        public Error(int code, string description)
        {
            this.code = code;
            this.description = description;
        }
    }

    /// <summary>
    /// Receives the response of each request a factory or session made with this handler.
    /// </summary>
    public abstract class IEventHandler
    {
        public abstract void onComplete(string uuid, IResponse response);
    }

    public abstract class IResponse
    {
        public abstract bool success();

        public abstract int responseCode();

        public abstract string contentText();

        public abstract string contentType();

        public abstract Error error();
    }

    /// <summary>
    /// One request. send() is synchronous and reports to the handler with this request's uuid.
    /// </summary>
    public abstract class IRequest
    {
        private readonly string uuid = Guid.NewGuid().ToString();

        public string getUuid()
        {
            return uuid;
        }

        public abstract void send();

        public abstract bool setUrl(string url);

        public abstract bool setMethod(Method method);

        public abstract bool setPostPayload(string body, string contentType);

        public abstract bool setMaxResponseSize(long maxResponseSize);

        protected abstract bool isValid();
    }

    public abstract class ISession
    {
        public abstract IRequest createRequest();
    }

    public abstract class IFactory
    {
        public abstract IRequest createRequest(IEventHandler eventHandler, long timeout);

        public abstract ISession createSession(IEventHandler eventHandler, long timeout);
    }
}
