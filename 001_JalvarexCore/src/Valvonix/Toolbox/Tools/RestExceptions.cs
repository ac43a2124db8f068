/*
 * Defines the exception hierarchy for REST calls. RestException splits into request-side and
 * response-side errors, and response errors keep the request and response bodies.
 * RestResponseErrorException adds the HTTP status code and response headers. The redirect,
 * unauthorized, not-found and server-error subclasses add only their type, so callers tell them
 * apart with catch clauses or type patterns, most specific first.
 */
using System;
using System.Net;
using System.Net.Http.Headers;

namespace Valvonix.Toolbox.Tools
{
    public class RestException : Exception
    {
        public RestException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class RestRequestException : RestException
    {
        public RestRequestException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class RestResponseException : RestException
    {
        /// <summary>
        /// Either body may be null, which is the constructor's default.
        /// </summary>
        public string RequestBody { get; }
        public string ResponseBody { get; }

        public RestResponseException(string message, Exception innerException = null, string requestBody = null, string responseBody = null) : base(message, innerException)
        {
            RequestBody = requestBody;
            ResponseBody = responseBody;
        }
    }

    public class RestResponseErrorException : RestResponseException
    {
        /// <summary>
        /// The constructors don't take the status or headers, so code in this assembly sets them
        /// after construction through the internal setters. Outside the assembly they are
        /// read-only.
        /// </summary>
        public HttpStatusCode StatusCode { get; internal set; }
        public HttpResponseHeaders ResponseHeaders { get; internal set; }
        public RestResponseErrorException(string message, Exception innerException = null, string requestBody = null, string responseBody = null) : base(message, innerException, requestBody, responseBody)
        {
        }
    }

    public class RestResponseRedirectException : RestResponseErrorException
    {
        public RestResponseRedirectException(string message, Exception innerException = null, string requestBody = null, string responseBody = null) : base(message, innerException, requestBody, responseBody)
        {
        }
    }

    public class RestUnauthorizedException : RestResponseErrorException
    {
        public RestUnauthorizedException(string message, Exception innerException = null, string requestBody = null, string responseBody = null) : base(message, innerException, requestBody, responseBody)
        {
        }
    }

    /// <summary>
    /// ApiResultExtensions maps only this type to ApiErrorCode.RestNotFoundException. The other
    /// subclasses fall under UnknownError.
    /// </summary>
    public class RestNotFoundException : RestResponseErrorException
    {
        public RestNotFoundException(string message, Exception innerException = null, string requestBody = null, string responseBody = null) : base(message, innerException, requestBody, responseBody)
        {
        }
    }

    public class RestServerErrorException : RestResponseErrorException
    {
        public RestServerErrorException(string message, Exception innerException = null, string requestBody = null, string responseBody = null) : base(message, innerException, requestBody, responseBody)
        {
        }
    }
}
