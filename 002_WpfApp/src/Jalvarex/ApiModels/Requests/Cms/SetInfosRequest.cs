/*
 * Bundles a user profile with the authentication data sent with it.
 */
using Jalvarex.ApiModels.Entities;

namespace Jalvarex.ApiModels.Requests.Cms
{
    public class SetInfosRequest
    {
        public UserInfo User { get; set; }

        public AuthRequest Auth { get; set; }
    }
}
