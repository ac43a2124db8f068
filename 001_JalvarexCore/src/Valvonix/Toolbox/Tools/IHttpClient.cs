/*
 * Declares a disposable HTTP client with a timeout and base address, and a GET that returns the
 * response body as bytes and can be cancelled.
 */
namespace Valvonix.Toolbox.Tools
{
    public interface IHttpClient : System.IDisposable
    {
        System.TimeSpan Timeout { get; set; }

        System.Uri BaseAddress { get; set; }

        System.Threading.Tasks.Task<byte[]> GetByteArrayAsync(string requestUri, System.Threading.CancellationToken cancellationToken);
    }
}
