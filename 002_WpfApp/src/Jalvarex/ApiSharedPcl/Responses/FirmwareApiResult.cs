/*
 * Firmware response: an API result with the image bytes, an optional required flag and three
 * device options.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ApiSharedPcl.Responses
{
    public class FirmwareOptions
    {
        public uint Estimate1 { get; set; }
        public ushort Estimate2 { get; set; }
        public int Inclination { get; set; }
    }

    public class FirmwareApiResult : ApiResult
    {
        public byte[] Firmware { get; set; }
        /// <summary>
        /// Nullable, so it stays null when the response omits it.
        /// </summary>
        public bool? Required { get; set; }
        public FirmwareOptions FirmwareOptions { get; set; }
    }
}
