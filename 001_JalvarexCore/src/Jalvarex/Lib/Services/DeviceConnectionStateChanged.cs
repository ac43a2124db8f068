/*
 * Carries whether the device is now connected, as a single read-only flag.
 */
namespace Jalvarex.Lib.Services
{
	public class DeviceConnectionStateChanged
	{
		public bool IsConnected { get; }

		public DeviceConnectionStateChanged(bool isConnected)
		{
			IsConnected = isConnected;
		}
	}
}
