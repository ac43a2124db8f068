/*
 * An empty message type whose only meaning is its type: a device shutdown request.
 */
namespace Jalvarex.Lib.Services
{
	public class DeviceShutdownRequest
	{
		public DeviceShutdownRequest()
		{
		}
	}
}
