/*
 * Request body carrying a batch of speed records.
 */
using System.Collections.Generic;
using Jalvarex.ApiSharedPcl.Entities;

namespace Jalvarex.ApiSharedPcl.Requests
{
    public class SetSpeedRequest
    {
        public List<Speed> Speeds { get; set; }
    }
}
