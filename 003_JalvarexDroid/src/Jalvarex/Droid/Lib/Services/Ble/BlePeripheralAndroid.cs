/*
 * Android subclasses of the shared peripheral and connection types, each adding a property for the
 * native device or connection controller.
 */
using Jalvarex.Lib.Services;

namespace Jalvarex.Droid.Lib.Services.Ble
{
	public class BlePeripheralAndroid : BlePeripheral
	{

		public Android.Bluetooth.BluetoothDevice Device { get; set; }
	}
	
    public class BlePeripheralConnectionAndroid : BlePeripheralConnection
    {
        public PeripheralConnectionController PeripheralConnection { get; set; }
    }
}
