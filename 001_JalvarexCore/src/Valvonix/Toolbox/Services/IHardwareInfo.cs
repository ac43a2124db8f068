/*
 * Declares device and app identity details along with platform actions: opening the store for an
 * update, getting the library folder and dialing a phone number.
 */
namespace Valvonix.Toolbox.Services
{
	public interface IHardwareInfo
	{
		string DeviceId { get; }

		string Manufacturer { get; }
		string Model { get; }

		string OperatingSystem { get; }
		string OperatingSystemVersion { get; }

		string AppVersion { get; }
		string AppBuildVersion { get; }

		void OpenStoreOnAppUpdate();
		string GetLibraryFolder();
		void Dial(string phoneNumber);
    }
}
