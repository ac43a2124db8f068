/*
 * Request body pairing a device id and push token with the target mobile OS, iOS or Android.
 */
using Jalvarex.ApiSharedPcl.Entities;

namespace Jalvarex.ApiSharedPcl.Requests
{
    public enum TargetOs{
        Ios,
        Android
    }

    public class SetPushTokenRequest
    {
        public TargetOs Target { get; set; }
        public string DeviceId { get; set; }
        public string PushToken { get; set; }
    }
}
