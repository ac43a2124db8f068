/*
 * Request body wrapping one user profile.
 */
using Jalvarex.ApiModels.Entities;

namespace Jalvarex.ApiSharedPcl.Requests
{
    public class SetUserInfoRequest
    {
        public UserInfo User { get; set; }
    }
}
