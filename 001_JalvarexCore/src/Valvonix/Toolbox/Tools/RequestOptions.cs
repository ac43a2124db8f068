using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Valvonix.Toolbox.Tools
{
    /// <summary>
    /// Defaults: POST, the "Bearer" scheme, and post params encoded as JSON.
    /// </summary>
    public class RequestOptions
    {
        /// <summary>
        /// Some object describing the post params. It may be a IDictionary&lt;string, string&gt; for example
        /// </summary>
        public object PostParams { get; set; }

        /// <summary>
        /// Some object describing the get params. It may be a IDictionary&lt;string, string&gt; for example
        /// </summary>
        public object GetParams { get; set; }

        /// <summary>
        /// Http Method used
        /// </summary>
        public string HttpMethod { get; set; } = "POST";

        /// <summary>
        /// Sent with AuthorizationScheme.
        /// </summary>
        public  string AccessToken;

        /// <summary>
        /// If using an OAuth authentication method
        /// </summary>
        public string AuthorizationScheme => authorizationScheme;

        /// <summary>
        /// If true, will encode post parameters as a json object
        /// </summary>
        public bool EncodePostParamsInJson => encodePostParamsInJson;

        public HttpContent HttpContent => httpContent;

        private string authorizationScheme = "Bearer";

        private bool encodePostParamsInJson = true;

        private HttpContent httpContent = null;

        public  bool CompressBody => compressBody;

        public  bool ForceContentIsJson => forceContentIsJson;

        private readonly bool compressBody = false;

        private bool forceContentIsJson = false;

        public Action<HttpRequestHeaders> AddHeaders { get; set; }
        
        /// <summary>
        /// Action to be invoked before sending the request
        /// </summary>
        public Action<HttpRequestMessage> OnBeforeSending => onBeforeSending;
        
        private Action<HttpRequestMessage> onBeforeSending;

        /// <summary>
        /// Usefull for logging
        /// </summary>
        public IBestLogger Logger { get; set; }

        /// <summary>
        /// One shared instance. Changing its properties changes them for every caller that uses
        /// Default.
        /// </summary>
        public static RequestOptions Default { get; } = new RequestOptions();

        /// <summary>
        /// Takes alternating keys and values: ("a","1","b","2") gives {a:"1", b:"2"} with capacity
        /// 2. An odd count throws ArgumentException, and a repeated key throws from Dictionary.Add.
        /// It replaces any earlier PostParams instead of merging.
        /// </summary>
        public RequestOptions AddPostParams(params string[] postParams)
        {
            if (postParams.Length % 2 != 0)
                throw new ArgumentException("Must be a pair number", nameof(postParams));

            var dic = new System.Collections.Generic.Dictionary<string, string>(postParams.Length / 2);
            for (int i = 0; i < postParams.Length; i += 2)
            {
                dic.Add(postParams[i], postParams[i + 1]);
            }

            PostParams = dic;
            return this;
        }
        
        /// <summary>
        /// Same rules as AddPostParams, applied to GetParams.
        /// </summary>
        public RequestOptions AddGetParams(params string[] getParams)
        {
            if (getParams.Length % 2 != 0)
                throw new ArgumentException("Must be a pair number", nameof(getParams));

            var dic = new System.Collections.Generic.Dictionary<string, string>(getParams.Length / 2);
            for (int i = 0; i < getParams.Length; i += 2)
            {
                dic.Add(getParams[i], getParams[i + 1]);
            }

            GetParams = dic;
            return this;
        }
    }
}
