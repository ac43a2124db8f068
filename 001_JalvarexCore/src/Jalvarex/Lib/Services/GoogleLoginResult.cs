/*
 * Holds the result of a Google sign-in: ID token, user info and photo.
 */
using Jalvarex.ApiModels.Entities;

namespace Jalvarex.Lib.Services
{
    public class GoogleLoginResult
    {
        public string IdToken { get; set; }
        public UserInfo User { get; set; }
        public string Photo { get; set; }
    }
}
