/*
 * Request body carrying a batch of position samples.
 */
using System.Collections.Generic;
using Jalvarex.ApiSharedPcl.Entities;

namespace Jalvarex.ApiSharedPcl.Requests
{
    public class SetPositionRequest
    {
        public List<GeoPosition> Positions { get; set; }
    }
}
