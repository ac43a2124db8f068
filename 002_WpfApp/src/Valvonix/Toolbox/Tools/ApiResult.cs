/*
 * Base result type for API calls: an error code and text, plus raw request, response, status and
 * headers kept out of JSON. Any non-negative code counts as success. ApiResult<T> adds a typed
 * Value, and static helpers supply shared and fresh failure results.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace Valvonix.Toolbox.Tools
{
    public class ApiResult<T> : ApiResult
    {
        public T Value { get; set; }

        public ApiResult()
        {
        }

        public ApiResult(T value) => Value = value;
    }

    public class ApiResult
    {
        // ReSharper disable once InconsistentNaming
        [JsonIgnore]
        public string JsonString;

        /// <summary>
        /// Ok and Nok are single shared instances; NokResult builds a new object of the caller's
        /// type on each call.
        /// </summary>
        public static ApiResult Nok = new ApiResult { ErrorCode = ApiErrorCode.Generic, ErrorText = "Generic nok" };
        public static ApiResult Ok = new ApiResult {ErrorCode = ApiErrorCode.Success};

        public static T NokResult<T>() where T : ApiResult, new()
        {
            return new T { ErrorCode = ApiErrorCode.Generic, ErrorText = "Generic nok" };
        }

        public ApiErrorCode ErrorCode { get; set; }

        public string ErrorText { get; set; }

        [JsonIgnore]
        public string RequestBody { get; set; }

        [JsonIgnore]
        public string ResponseBody { get; set; }

        [JsonIgnore] public HttpStatusCode ResponseStatusCode { get; set; }
        [JsonIgnore] public HttpResponseHeaders ResponseHeaders { get; set; }

        /// <summary>
        /// Success holds for 0 and above: Success (0) is true, Cancelled (-2) and
        /// ClientUpdateRequired (-800) are false.
        /// </summary>
        public bool IsSuccess => ErrorCode >= ApiErrorCode.Success;

        public bool IsCancelled => ErrorCode == ApiErrorCode.Cancelled;

        public ApiResult()
        {
        }

        public ApiResult(string errorMessage, ApiErrorCode errorCode = ApiErrorCode.Generic)
        {
            this.ErrorCode = errorCode;
            this.ErrorText = errorMessage;
        }

        /// <summary>
        /// Copies code, text, JSON string and both bodies, but not the status code or headers,
        /// which keep their defaults.
        /// </summary>
        public ApiResult(ApiResult other)
        {
            this.ErrorCode = other.ErrorCode;
            this.ErrorText = other.ErrorText;
            this.JsonString = other.JsonString;  
            this.RequestBody = other.RequestBody;
            this.ResponseBody = other.ResponseBody;
        }

        /// <summary>
        /// Empty here; derived types may override it to react to the exception.
        /// </summary>
        public virtual void AfterCreateError(Exception e)
        {
        }
    }

}
