using System.Net.Http;

namespace Valvonix.Toolbox.Tools
{
    /// <summary>
    /// An HttpClient on the default handler, which goes through the system's proxy.
    /// </summary>
    public class HttpClientWithProxy : HttpClient, IHttpClient
    {
    }
}
