/*
 * Declares the signed-in user's session. The session is filled in one step by Create, which stores
 * the provider, credentials, user info and token together. ClearSession takes flags that tell
 * whether the session was lost and whether an upgrade is required. The session also exposes the
 * database service.
 */
using Jalvarex.ApiModels.Entities;
using Jalvarex.Lib.Services;

namespace Jalvarex.Lib.Models
{
	public interface IUserSession
	{
		AuthToken AccessToken { get; }
		string Provider { get; }
		string Login { get; }
		string Password { get; }
		UserInfo User { get; }
		string UserFolderName { get; }

		void Create(string provider, string email, string secret, UserInfo user, AuthToken authToken);

		void ClearSession(bool isSessionLost = true, bool upgradeRequired = false);

		MainDbService MainDbService { get; }
		
	}
}
