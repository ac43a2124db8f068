/*
 * Declares push registration, which exposes the current token and raises an event when it changes.
 */
using System;
using System.Threading.Tasks;

namespace Jalvarex.Lib.Services
{
	public interface IPushService
	{
		string PushToken { get; }
		event EventHandler<EventArgs> PushTokenChanged;
		Task<bool> RegisterPush();
	}
}
