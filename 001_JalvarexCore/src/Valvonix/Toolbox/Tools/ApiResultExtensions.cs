/*
 * Turns REST calls into ApiResult values instead of exceptions. Post and Get build RequestOptions
 * and go through Request<T>, which awaits Rest.Request and converts the response with ToObject<T>.
 * On any exception, Request<T> returns a new T filled in by CreateApiError. The first
 * CreateApiError form fills a given result, logs through the options' logger and calls
 * AfterCreateError. The second resolves IMvxLog from MvvmCross and builds a fresh T.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Logging;
using Newtonsoft.Json;

namespace Valvonix.Toolbox.Tools
{
    public static class ApiResultExtensions
    {
        public static Task<T> Post<T>(this Rest rest, string ws, CancellationToken cancel, object postParams, Action<HttpRequestHeaders> addHeaders = null, string accessToken = null) where T : ApiResult, new()
        {
            // HttpMethod keeps RequestOptions' default, POST.
            return rest.Request<T>(ws, new RequestOptions { PostParams = postParams, AddHeaders = addHeaders, AccessToken = accessToken }, cancel);
        }

        public static Task<T> Get<T>(this Rest rest, string ws, CancellationToken cancel, Action<HttpRequestHeaders> addHeaders = null, string accessToken = null, params string[] getParams) where T : ApiResult, new()
        {
            // AddGetParams pairs the strings as key and value, so ("page", "2") becomes {page: 2}.
            // An odd count throws ArgumentException here, before Request<T>'s catch, so it reaches
            // the caller.
            return rest.Request<T>(ws, new RequestOptions { HttpMethod = "GET", AddHeaders = addHeaders, AccessToken = accessToken }.AddGetParams(getParams), cancel);
        }


        public static async Task<T> Request<T>(this Rest rest, string ws, RequestOptions options = null, CancellationToken? cancel = default(CancellationToken?)) where T : ApiResult, new()
        {
            try
            {
                // ConfigureAwait(false) lets the continuation run without the captured
                // synchronization context. Exceptions thrown by ToObject<T> are caught as well.
                var response = await rest.Request(ws, options, cancel).ConfigureAwait(false);
                return response.ToObject<T>();
            }
            catch (Exception e)
            {
                // With null options the logger is null, so no trace is written.
                return CreateApiError<T>(new T(), e, ws, options?.Logger);
            }
        }

        public static T CreateApiError<T>(this T o, Exception e, string ws, IBestLogger logger) where T : ApiResult
        {
            // Order matters: RestNotFoundException derives from RestResponseException, so its case
            // must come first. Unauthorized, server-error and redirect exceptions reach the
            // RestResponseException case and get UnknownError, plus the bodies, status code and
            // headers.
            switch (e)
            {
                case TaskCanceledException _:
                    logger?.Trace(() => $"Call to ws {ws} cancelled");
                    o.ErrorCode = ApiErrorCode.TaskCanceledException;
                    o.ErrorText = "cancelled (timeout?)";
                    break;
                case RestNotFoundException r:
                    logger?.Trace(() => $"Error in service '{ws}': ({r.StatusCode})");
                    o.ErrorCode = ApiErrorCode.RestNotFoundException;
                    o.ErrorText = e.ToLongString(false);
                    break;
                case JsonReaderException _:
                    o.ErrorCode = ApiErrorCode.JsonReaderException;
                    o.ErrorText = e.ToLongString(false);
                    break;
                case WebException w:
                    o.ErrorCode = ApiErrorCode.NetworkError;
                    o.ErrorText = $"WebException code {w.Status}: {w.Message}";
                    break;
                case RestResponseException r:
                    o.ErrorCode = ApiErrorCode.UnknownError;
                    o.ErrorText = e.ToLongString(false);
                    o.RequestBody = r.RequestBody;
                    o.ResponseBody = r.ResponseBody;
                    if (r is RestResponseErrorException re)
                    {
                        o.ResponseStatusCode = re.StatusCode;
                        o.ResponseHeaders = re.ResponseHeaders;
                    }

                    break;
                default:
                    o.ErrorCode = ApiErrorCode.UnknownError;
                    o.ErrorText = e.ToLongString(false);
                    break;
            }

            // Runs after all fields are set, so an override sees the final code and text.
            o.AfterCreateError(e);
            return o;
        }

        /// <summary>
        /// Unlike the form above, this one logs to the MvvmCross IMvxLog and uses e.Message for
        /// not-found and JSON errors. It copies no request or response bodies and does not call
        /// AfterCreateError.
        /// </summary>
        public static T CreateApiError<T>(this Exception e, string ws) where T : ApiResult, new()
        {
            var log = Mvx.Resolve<IMvxLog>();
            switch (e)
            {
                case TaskCanceledException _:
                    log.Warn($"Call to ws {ws} cancelled");
                    return new T { ErrorCode = ApiErrorCode.TaskCanceledException, ErrorText = "cancelled (timeout?)" };
                case RestNotFoundException r:
                    log.Error($"Error in service '{ws}': ({r.StatusCode})");
                    return new T { ErrorCode = ApiErrorCode.RestNotFoundException, ErrorText = e.Message };
            }

            // Cancellation and not-found have already returned with shorter log entries. Every
            // other exception logs its full text before it is mapped.
            log.Error($"Error in service '{ws}': {e.ToLongString(true)}");
            switch (e)
            {
                case JsonReaderException _:
                    return new T { ErrorCode = ApiErrorCode.JsonReaderException, ErrorText = e.Message };
                case WebException w:
                    return new T { ErrorCode = ApiErrorCode.NetworkError, ErrorText = $"WebException code {w.Status}: {w.Message}" };
            }

            return new T { ErrorCode = ApiErrorCode.UnknownError, ErrorText = e.ToLongString(true) };
        }
    }
}
