/*
 * Holds a token string with its provider name and its UTC expiry time.
 */
using System;

namespace Jalvarex.ApiModels.Entities
{
    public class AuthToken
    {
        public string Provider { get; set; }
        public string Token { get; set; }
        public DateTime ExpiresUtc { get; set; }
    }
}
