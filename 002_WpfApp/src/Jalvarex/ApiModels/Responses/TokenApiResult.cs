/*
 * API result carrying an access token, its UTC expiry, the user profile and a new-user flag.
 */
using System;
using Jalvarex.ApiModels.Entities;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ApiModels.Responses
{
    public class TokenApiResult : ApiResult
    {
        public string AccessToken { get; set; }

        public DateTime ExpiresUtc { get; set; }

        public UserInfo User { get; set; }

        public bool IsNewUser { get; set; }
    }
}
