/*
 * Request body wrapping a single trip; its parts are not serialized.
 */
using Jalvarex.ApiSharedPcl.Entities;

namespace Jalvarex.ApiSharedPcl.Requests
{
    public class SetTripRequest
    {
        public Trip Trip { get; set; }
    }
}
