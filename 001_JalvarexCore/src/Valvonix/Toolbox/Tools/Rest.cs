/*
 * Sends one HTTP request built from a path and a RequestOptions object and returns the reply as a
 * JToken, turning failures into the Rest exception types. The public Request passes isRetrying
 * false to the private overload, which proceeds in order: it builds the query string, sets headers
 * and body, runs the caller hooks, sends through a new HttpClient, and parses the body by content
 * type. It then maps non-success status codes to exceptions. On a 401, when a refresher is set and
 * the request carried a token, it refreshes once, stores the new token in the same options object
 * and calls itself again with isRetrying true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Valvonix.Toolbox.Tools
{
    public sealed class Rest
    {
        /// <summary>
        /// Logger that drops every message; because TraceEnabled is false, Request skips its
        /// trace-only work such as reading the request body back.
        /// </summary>
        public sealed class NoLogger : IBestLogger
        {
            public bool TraceEnabled => false;
            private static readonly NoLogger Instance = new NoLogger();
            public void Trace(Func<string> s, bool traceEnabled = true, string method = null, int lineNumber = 0)
            {
            }
        }

        /// <summary>
        /// Optional; when null, a 401 reply always ends in RestUnauthorizedException with no retry.
        /// </summary>
        private readonly IRefreshAccessToken refreshAccessToken;
        /// <summary>
        /// Applied to every HttpClient the factory returns, just before sending; nothing in this
        /// class changes it from 30 seconds.
        /// </summary>
        private TimeSpan timeout = TimeSpan.FromSeconds(30);
        public IBestLogger Logger { get; }
        /// <summary>
        /// Used only when PostParams are sent as JSON. Null and default values are left out, so a
        /// property holding 0 or false is not sent at all.
        /// </summary>
        public JsonSerializerSettings JsonSerializationSettings { get; set; }

        public TimeSpan HttpTimeout => this.timeout;

        /// <summary>
        /// ex: https://yoururl.com/api/ - Base Address for HttPClient
        /// </summary>
        public Uri BaseAddress { get; set; }
        
        /// <summary>
        /// Called once per request; the client it returns is disposed after that single send.
        /// </summary>
        private Func<HttpClient> createHttpClient;
        private EventHandler<BeforeRequestEventArgs> BeforeRequest;

        public event EventHandler<BeginRequestEventArgs> BeginRequest;

        /// <summary>
        /// When set, a 403 reply whose body was parsed is handed to this callback, and Request
        /// returns the parsed body instead of throwing.
        /// </summary>
        public Action<JToken> OnForbidden { get; set; }

        /// <summary>
        /// Write-only; assigning null restores DefaultCreateHttpClient, so the factory is never
        /// null.
        /// </summary>
        public Func<HttpClient> CreateHttpClient
        {
            set { this.createHttpClient = value ?? DefaultCreateHttpClient; }
        }

        public Rest(Func<HttpClient> createHttpClient = null, IRefreshAccessToken refreshAccessToken = null, IBestLogger logger = null)
        {
            this.refreshAccessToken = refreshAccessToken;
            Logger = logger ?? new NoLogger();

            JsonSerializationSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                Formatting = Formatting.None,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                DateParseHandling = DateParseHandling.DateTimeOffset,
            };

            // Goes through the property setter so a null argument gets the default factory.
            this.CreateHttpClient = createHttpClient;
        }

        private HttpClient DefaultCreateHttpClient()
        {
            return new HttpClient();
        }
        
        /// <summary>
        /// Perform a Get or Post on the specified WebService
        /// Can throw RestResponseUnauthorizedException, RestServerErrorException, RestResponseErrorException
        /// </summary>
        /// <param name="ws">Url to call</param>
        /// <param name="options">Request options</param>
        /// <param name="cancel"></param>
        public Task<JToken> Request(string ws, RequestOptions options = null, CancellationToken? cancel = null)
        {
            return Request(false, ws, options, cancel);
        }

        // ReSharper disable once RedundantNameQualifier
        private async Task<JToken> Request(bool isRetrying, string path, RequestOptions options, CancellationToken? cancellationToken = null)
        {
            HttpResponseMessage response;

            if (options == null) options = RequestOptions.Default;

            // Raised before the leading slash is stripped, so handlers see the path exactly as
            // passed.
            this.BeginRequest?.Invoke(this, new BeginRequestEventArgs(options, path, cancellationToken ?? CancellationToken.None));
            
            if (path.StartsWith("/", StringComparison.InvariantCulture))
                path = path.SubstringSafe(1);

            // A logger set in the options overrides the instance logger for this call only.
            var log = options.Logger ?? Logger;
            log.Trace(() => $"Calling {path}");

            JToken result = null;
            HttpRequestMessage message = null;
            string responseBody = null;
            string requestBody = null;

            try
            {
                var requestUrl = path;
                if (options.GetParams != null)
                {
                    // A string dictionary is used as is; any other object goes through
                    // Helpers.ObjectToDictionary. Keys and values are escaped and joined with '&',
                    // the trailing '&' is removed, and a null value gives "key=". For example,
                    // q="a b" and n=null give "q=a%20b&n=".
                    var str =
                        ((options.GetParams as IDictionary<string, string>)?.ToList()
                         ?? Helpers.ObjectToDictionary(options.GetParams).ToList())
                        .Aggregate(new StringBuilder(),
                                   (sb, property) => sb.Append(Uri.EscapeDataString(property.Key)).Append('=')
                                                       .Append(property.Value == null
                                                                   ? null
                                                                   : Uri.EscapeDataString(property.Value)).Append('&'),
                                   sb => (sb.Length > 0 ? sb.Remove(sb.Length - 1, 1) : sb).ToString());
                    // Uses '&' if the path already has a query: "items?x=1" with "q=2" becomes
                    // "items?x=1&q=2".
                    requestUrl += (requestUrl.Contains("?") ? '&' : '?') + str;
                }

                message = new HttpRequestMessage(new HttpMethod(options.HttpMethod), requestUrl);
                // The invariant culture has an empty name, so in that case no Accept-Language
                // header is sent.
                if (!string.IsNullOrWhiteSpace(CultureInfo.CurrentCulture.Name))
                    message.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(CultureInfo.CurrentCulture.Name));
                message.Headers.Add("x-client", "contoso-mspcl-5.11");
                message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Only adds the header; the body is not compressed here.
                if (options.CompressBody)
                    message.Headers.Add("x-compress", "true");

                log.Trace(() => $"sent headers for {path}: \n{message.Headers.ToString().Replace("\r\n", "\n").Replace("\n\n", "\n")}");

                // PostParams take priority; when both are set, options.HttpContent is ignored.
                if (options.PostParams != null)
                {
                    if (options.EncodePostParamsInJson)
                    {
                        var jsonPostParams =JsonConvert.SerializeObject(options.PostParams, Formatting.None, JsonSerializationSettings);
                        message.Content = new StringContent(jsonPostParams, Encoding.UTF8, "application/json");
                        requestBody = jsonPostParams;
                        log.Trace(() => $"body POST as JSON (type {options.PostParams.GetType().Name}): {jsonPostParams}");
                    }
                    else
                    {
                        // Same key=value escaping and '&' joining as the query string above, sent
                        // as form-urlencoded.
                        var dict = (options.PostParams as IDictionary<string, string>)?.ToList()
                                   ?? Helpers.ObjectToDictionary(options.PostParams).ToList();

                        var urlEncodedPostParams = dict.Aggregate(new StringBuilder(),
                                                                  (sb, property) => sb.Append(Uri.EscapeDataString(property.Key))
                                                                                      .Append('=')
                                                                                      .Append(property.Value == null
                                                                                                  ? null
                                                                                                  : Uri.EscapeDataString(property.Value))
                                                                                      .Append('&'),
                                                                  sb => (sb.Length > 0 ? sb.Remove(sb.Length - 1, 1) : sb).ToString());

                        message.Content = new StringContent(urlEncodedPostParams, Encoding.UTF8, "application/x-www-form-urlencoded");
                        requestBody = urlEncodedPostParams;
                        log.Trace(() => $"body POST as URLENCODED: {urlEncodedPostParams}");
                    }
                }
                else if (options.HttpContent != null)
                {
                    message.Content = options.HttpContent;
                }

                if (options.AccessToken != null)
                    message.Headers.Authorization = new AuthenticationHeaderValue(options.AuthorizationScheme, options.AccessToken);

                // A POST without PostParams or HttpContent gets an empty string body instead of no
                // content.
                if (options.HttpMethod == "POST" && message.Content == null)
                    message.Content = new StringContent("");

                // Reading the content back blocks on the result, so it is done only when tracing
                // is on.
                if (log.TraceEnabled)
                {
                    var content = message.Content != null ? message.Content.ReadAsStringAsync().Result : "(null content)";

                    log.Trace(() => $"{message.Method} to {message.RequestUri}");
                    log.Trace(() => $"Sent body: (size:{content.Length})\n{content}");
                }

                // The hooks run in this order after the trace output, so headers or content they
                // change do not appear in the logs above.
                options.AddHeaders?.Invoke(message.Headers);
                options.OnBeforeSending?.Invoke(message);
                this.BeforeRequest?.Invoke(this, new BeforeRequestEventArgs(message));
                // A new client for each call; Timeout and BaseAddress are set before its first and
                // only send.
                using (var httpClient = this.createHttpClient())
                {
                    httpClient.Timeout = HttpTimeout;
                    if (BaseAddress != null)
                        httpClient.BaseAddress = BaseAddress;

                    response = await httpClient.SendAsync(message, cancellationToken ?? CancellationToken.None).ConfigureAwait(false);
                    // Throws even if the send has already completed, so a late cancellation still
                    // discards the reply.
                    cancellationToken?.ThrowIfCancellationRequested();
                }

                if (response.Content != null)
                {
                    responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (log.TraceEnabled)
                    {
                        log.Trace(() => $"Response:\r\nStatus-Code: {response.StatusCode}\r\nContent-Type: {response.Content.Headers?.ContentType?.MediaType}\r\n"
                                        + $"Content:\r\n{responseBody}\r\n\r\n");
                    }

                    // MediaType excludes parameters such as charset, so "application/json;
                    // charset=utf-8" matches. An empty JSON body becomes an empty JObject, not
                    // null.
                    if (response.Content.Headers?.ContentType?.MediaType == "application/json" || options.ForceContentIsJson)
                    {
                        if (responseBody.Length == 0)
                        {
                            result = new JObject();
                        }
                        else
                            try
                            {
                                result = JToken.Parse(responseBody);
                            }
                            catch (Exception ex)
                            {
                                throw new RestResponseErrorException($"bad json received from {path}", ex, requestBody, responseBody);
                            }
                    }
                    else if (response.Content.Headers?.ContentType?.MediaType == "text/html")
                    {
                        // HTML is not parsed; the whole body is returned under the "html" key.
                        result = new JObject {["html"] = responseBody};
                    }
                    else
                    {
                        // Any other type is read as form-urlencoded pairs. The split limit of 2
                        // keeps '=' inside values, so "a=1&t=x=y&c" gives a:"1", t:"x=y", c:null.
                        result = new JObject();
                        foreach (var kp in responseBody.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(g => g.Split(new[] { '=' }, 2).Select(Uri.UnescapeDataString).ToList()).Where(kp => kp.Count != 0 && kp[0] != null))
                        {
                            result[kp[0]] = kp.Count > 1 ? kp[1] : null;
                        }
                    }
                }
            }
            catch (RestResponseException)
            {
                // The library's own response exceptions pass through unchanged, so the generic
                // catch below does not wrap them again.
                throw;
            }
            catch (JsonWriterException wEx)
            {
                throw new RestRequestException("postParams can not be serialized", wEx);
            }
            catch (JsonReaderException rEx)
            {
                throw new RestResponseException("bad json received from " + path, rEx, requestBody, responseBody);
            }
            catch (TaskCanceledException)
            {
                // TaskCanceledException derives from OperationCanceledException, so this catch
                // must stay above the next one.
                throw;
            }
            catch (OperationCanceledException ex)
            {
                // Other cancellations, such as the one from ThrowIfCancellationRequested above,
                // are turned into TaskCanceledException so callers catch one type.
                throw new TaskCanceledException("operation cancelled", ex);
            }
            catch (WebException ex)
            {
                // Offline and unknown-host errors are recognised by message prefix and rethrown
                // without the inner exception.
                if (ex.Message.StartsWith("The Internet connection appears to be offline"))
                    throw new RestResponseException($"Internet disconnected, can not call {BaseAddress} / {path}", null, requestBody, responseBody);
                if (ex.Message.StartsWith("A server with the specified hostname could not be found"))
                    throw new RestResponseException($"Could not find host of {BaseAddress} / {path}", null, requestBody, responseBody);
                throw new RestResponseException($"Webexception calling {BaseAddress} / {path}", ex, requestBody, responseBody);
            }
            catch (IOException ex)
            {
                // An IOException while sending or reading is reported as a request failure.
                throw new RestRequestException("connection closed", ex);
            }
            catch (Exception ex)
            {
                if (ex.Message.StartsWith("The Internet connection appears to be offline"))
                    throw new RestRequestException($"Internet disconnected, can not call {BaseAddress} / {path}", null);
                if (ex.Message.StartsWith("A server with the specified hostname could not be found"))
                    throw new RestRequestException($"Could not find host of {BaseAddress} / {path}", null);

                // Anything else keeps the original exception as inner, along with the request and
                // response bodies captured so far.
                throw new RestResponseException("generic exception calling " + path, ex, requestBody, responseBody);
            }

            // Status handling runs after parsing, so result already holds any error body the
            // server returned.
            if (!response.IsSuccessStatusCode)
            {
                // Non-success codes below 400 are thrown as a redirect exception carrying the
                // status and response headers.
                if ((int)response.StatusCode < 400)
                    throw new RestResponseRedirectException(null, null, null, null) { StatusCode = response.StatusCode, ResponseHeaders = response.Headers };

                string errorMessage;
                try
                {
                    // Prefers errors.message from a JSON body, otherwise the raw body. Indexing
                    // throws when "errors" is an array or a plain value, and the catch then falls
                    // back to the indented JSON.
                    errorMessage = result?["errors"]?["message"] != null ? (string)result["errors"]["message"] : responseBody;
                }
                catch
                {
                    errorMessage = result?.ToString(Formatting.Indented);
                }

                // Guarantees a non-null message for the length check and substring calls below.
                if (errorMessage == null) errorMessage = string.Empty;

                switch (response.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        {
                            var ex = new RestUnauthorizedException(errorMessage, null, requestBody, responseBody) { StatusCode = response.StatusCode, ResponseHeaders = response.Headers };

                            // Refresh is tried only on the first attempt, with a refresher set and
                            // a token sent. The retry passes isRetrying true, so a second 401
                            // throws.
                            if (!isRetrying && this.refreshAccessToken != null && options.AccessToken != null)
                            {
                                log.Trace(() => $"Rest: HttpStatusCode.Unauthorized, triggering TryRefreshAccessToken. Info:{errorMessage.SubstringSafe(0, 1000)}");
                                var t = await this.refreshAccessToken.TryRefreshAccessToken(cancellationToken ?? CancellationToken.None).ConfigureAwait(false);
                                // Item1 is the success flag and Item2 the new token; the token is
                                // written into the caller's options object, so later calls reuse
                                // it.
                                if (t.Item1)
                                {
                                    options.AccessToken = t.Item2;
                                    //retry request with refreshed token
                                    return await Request(true, path, options, cancellationToken).ConfigureAwait(false);
                                }
                            }
                            //default is exception
                            throw ex;
                        }
                    case HttpStatusCode.Forbidden:
                        // Without a parsed body or a callback, a 403 throws like any other error.
                        if (result != null && OnForbidden != null)
                            OnForbidden(result);
                        else
                            throw new RestResponseErrorException(errorMessage, null, requestBody, responseBody) { StatusCode = response.StatusCode, ResponseHeaders = response.Headers };
                        // After the callback, control reaches the return below with the parsed
                        // body.
                        break;
                    case HttpStatusCode.NotFound:
                        throw new RestNotFoundException(errorMessage, null, requestBody, responseBody) { StatusCode = response.StatusCode, ResponseHeaders = response.Headers };
                    case HttpStatusCode.InternalServerError:
                        // The message is cut to 300 characters, and the token is shown only as
                        // "***" in the exception text.
                        if (errorMessage.Length > 300)
                            errorMessage = errorMessage.SubstringSafe(0, 300);
                        throw new RestServerErrorException($"[token: {(options.AccessToken != null ? "***" : null)}; path: {path}; requestBody:{requestBody}]\n{errorMessage}", null, requestBody, responseBody) { StatusCode = response.StatusCode, ResponseHeaders = response.Headers };
                    default:
                        throw new RestResponseErrorException(errorMessage, null, requestBody, responseBody) { StatusCode = response.StatusCode, ResponseHeaders = response.Headers };
                }
            }
            // Null when the reply had no content object.
            return result;
        }
    }
}
