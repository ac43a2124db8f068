/*
 * Identifies a device by MAC address, model, hardware and firmware versions, and serial number.
 */
namespace Jalvarex.ApiSharedPcl.Entities
{
    public class JalvarexDevice
    {
        public string MacAddress { get; set; }
        public string Model { get; set; }
        public string HardwareVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string Serial { get; set; }
    }
}
