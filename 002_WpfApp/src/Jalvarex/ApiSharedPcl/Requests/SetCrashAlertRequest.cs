/*
 * Request body wrapping one crash alert to send.
 */
using Jalvarex.ApiSharedPcl.Entities;

namespace Jalvarex.ApiSharedPcl.Requests
{
    public class SetCrashAlertRequest
    {
        public CrashAlert CrashAlert { get; set; }
    }
}
