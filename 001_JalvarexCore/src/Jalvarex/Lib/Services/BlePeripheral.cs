/*
 * Plain data holders for Bluetooth LE devices: one pairs a display name with an identifier, the
 * other carries hardware details read from a device.
 */
using System;

namespace Jalvarex.Lib.Services
{
    public class BlePeripheral
    {
        public string Name { get; set; }

        public Guid Id { get; set; }
    }

    public class BleHardwareInfo
    {
        public string SerialNumber { get; set; }

        public string FirmwareRevision { get; set; }

        public string HardwareRevision { get; set; }

        public string Manufacturer { get; set; }

        public string MacAddress { get; set; }
    }
}
