using Jalvevan.SharedSuite.Generated;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Jalvevan.SharedSuite
{
    /// <summary>
    /// Wraps either a response or an exception. When both are null it counts as failure with code
    /// -1 and still reports an empty Error.
    /// </summary>
    class HttpResponse : IResponse
    {
        HttpResponseMessage response;
        HttpRequestException exception;

        public HttpResponse(HttpResponseMessage response, HttpRequestException e)
        {
            this.response = response;
            this.exception = e;
        }

        /// <summary>
        /// This returns a boolean result reflecting the success or failure of the current HTTP request.
        /// </summary>
        /// <return> a boolean indicating request success or failure.</return>
        public override bool success()
        {
            return this.response != null && this.response.IsSuccessStatusCode;
        }

        /// <summary>
        /// This returns an integer that is the HTTP response code for the response
        /// </summary>
        /// <return> an integer indicating the HTTP response code (e.g. 404) - if the response code could not
        ///          be found, this should return a negative number</return>
        public override int responseCode()
        {
            // Returns -1 when no response exists, as the interface requires a negative value here.
            return this.response == null ? -1 : (int) this.response.StatusCode;
        }

        /// <summary>
        /// This returns a string that is the contents of the HTTP response body
        /// </summary>
        /// <return> a string containing the response body</return>
        public override string contentText()
        {
            if (this.response == null || this.response.Content == null)
            {
                return "";
            }

            // A failed body read gives an empty string instead of throwing.
            try
            {
                return this.response.Content.ReadAsStringAsync().Result;
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// This returns a string of contentType.
        /// The value of the Content-Type header.
        /// This value is required in the case of a POST request.
        /// </summary>
        /// <return> a string containing the Content-Type </return>
        public override string contentType()
        {
            if (this.response == null || this.response.Content == null || this.response.Content.Headers == null)
            {
                return "";
            }
            IEnumerable<string> values;
            // Content-Type is looked up only in the content headers, and only the first value is
            // returned.
            if (!this.response.Content.Headers.TryGetValues("Content-Type", out values))
            {
                return "";
            }
            return values.FirstOrDefault();
        }

         /// <summary>
        /// This returns an error object that is used to report a detailed status on the current
        /// http request.
        /// A success response should return an error object with 0 error code,
        /// while a failed response should return an error object with a meaningful error string.
        /// </summary>
        /// <return> an error object containing the result of a given request</return>
        public override Error error()
        {
            // A non-success HTTP status takes priority over the exception, and it reports the
            // status code and reason phrase.
            if (this.response != null && !this.response.IsSuccessStatusCode)
            {
                return new Error((int) this.response.StatusCode, this.response.ReasonPhrase);
            }
            
            if (this.exception != null)
            {
                return new Error(-1, this.exception.Message);
            }

            return new Error();
        }
    }
}
