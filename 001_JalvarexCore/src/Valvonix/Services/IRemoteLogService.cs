/*
 * Declares remote logging of a message and tells whether logging is currently active.
 */
using System.Threading.Tasks;

namespace Valvonix.Services
{
	public interface IRemoteLogService
	{
		Task DoLog(string message);
		bool IsLogging { get; }
	}
}
