/*
 * Token request body; Email and Secret serialize as client_id and client_secret, and GrantType as
 * grant_type.
 */
using Newtonsoft.Json;

namespace Jalvarex.ApiModels.Requests
{
    public class TokenRequest
    {
        [JsonProperty("grant_type")] public string GrantType { get; set; }

        public string Type { get; set; }

        [JsonProperty("client_id")] public string Email { get; set; }

        [JsonProperty("client_secret")] public string Secret { get; set; }
    }
}
