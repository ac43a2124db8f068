/*
 * Declares app sharing in which the content, URL and email subject are all optional.
 */
namespace Valvonix.Services
{
	public interface IShareService
	{
		void ShareApp(string content = null, string url = null, string emailSubject = null);
	}
}
