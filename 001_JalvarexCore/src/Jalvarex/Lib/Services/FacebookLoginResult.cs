/*
 * Holds the result of a Facebook sign-in: ID token, user info and photo. The token's expiry date
 * can only be set; it is kept in a private field.
 */
using Jalvarex.ApiModels.Entities;
using System;

namespace Jalvarex.Lib.Services
{
    public class FacebookLoginResult
    {
        public string IdToken { get; set; }
        public DateTimeOffset IdTokenExpireDate { set { idTokenExpireDate = value; } }
        private DateTimeOffset idTokenExpireDate;
        
        public UserInfo User { get; set; }
        public string Photo { get; set; }
    }
}
