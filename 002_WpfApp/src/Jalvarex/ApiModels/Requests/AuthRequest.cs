/*
 * Carries an auth type, scope, expiry and a secret that serializes under the JSON name
 * client_secret.
 */
using System;
using Newtonsoft.Json;

namespace Jalvarex.ApiModels.Requests
{
    public class AuthRequest
    {
        public string Type { get; set; }

        [JsonProperty("client_secret")] public string Secret { get; set; }

        public string Scope { get; set; }

        public DateTimeOffset Expires { get; set; }
    }
}
