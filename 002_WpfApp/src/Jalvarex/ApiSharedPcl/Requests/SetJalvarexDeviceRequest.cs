/*
 * Request body wrapping one device's identifying details.
 */
using Jalvarex.ApiSharedPcl.Entities;

namespace Jalvarex.ApiSharedPcl.Requests
{
    public class SetJalvarexDeviceRequest
    {
        public JalvarexDevice Device { get; set; }
    }
}
