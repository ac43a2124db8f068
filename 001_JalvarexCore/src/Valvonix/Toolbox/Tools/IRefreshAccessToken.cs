/*
 * Declares a cancellable token refresh; Item1 of the tuple is the status and Item2 is the new
 * access token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Valvonix.Toolbox.Tools
{
	/// <summary>
	/// status, newAccessToken
	/// </summary>
	public interface IRefreshAccessToken
	{
		Task<System.Tuple<bool, string>> TryRefreshAccessToken(CancellationToken cancel);
	}
}
