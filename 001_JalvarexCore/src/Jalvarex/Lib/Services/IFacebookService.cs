/*
 * Declares a Facebook login that completes with a FacebookLoginResult.
 */
using System.Threading.Tasks;

namespace Jalvarex.Lib.Services
{
	public interface IFacebookService
	{
		Task<FacebookLoginResult> Login();
	}
}
