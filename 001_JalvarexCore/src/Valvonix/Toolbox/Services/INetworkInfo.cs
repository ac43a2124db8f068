/*
 * Declares observable streams of internet reachability changes and of application lifecycle
 * changes.
 */
using System;

namespace Valvonix.Toolbox.Services
{
	public interface INetworkInfo
	{
		IObservable<InternetReachability> WhenStatusChanged();

		IObservable<ApplicationState> WhenStateChanged();
	}
}
