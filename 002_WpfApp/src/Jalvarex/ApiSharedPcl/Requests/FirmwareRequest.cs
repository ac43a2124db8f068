/*
 * Request body carrying the device whose firmware is requested.
 */
using Jalvarex.ApiSharedPcl.Entities;

namespace Jalvarex.ApiSharedPcl.Requests
{
    public class FirmwareRequest
    {
        public JalvarexDevice Device { get; set; }
    }
}
