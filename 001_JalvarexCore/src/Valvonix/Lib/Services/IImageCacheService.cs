/*
 * Declares image lookup by URL; by default the image is downloaded when it is not cached, and a
 * cancellation token is optional.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Valvonix.Lib.Services
{
	public interface IImageCacheService
	{
		Task<string> GetImageAsync(string url, bool downloadIfNotInCache = true, CancellationToken? cancel = null);
	}
}
