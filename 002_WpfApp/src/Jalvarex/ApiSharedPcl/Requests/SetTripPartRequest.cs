/*
 * Request body wrapping a single trip part.
 */
using Jalvarex.ApiSharedPcl.Entities;

namespace Jalvarex.ApiSharedPcl.Requests
{
    public class SetTripPartRequest
    {
        public TripPart TripPart { get; set; }
    }
}
