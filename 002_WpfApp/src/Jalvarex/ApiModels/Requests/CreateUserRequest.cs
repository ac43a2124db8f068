/*
 * Bundles a new user's profile, authentication data and an optional DrupalUid that may be left
 * null.
 */
using Jalvarex.ApiModels.Entities;

namespace Jalvarex.ApiModels.Requests
{
    public class CreateUserRequest
    {
        public int? DrupalUid { get; set; }
        public UserInfo User { get; set; }
        public AuthRequest Auth { get; set; }
    }
}
