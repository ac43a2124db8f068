namespace Valvonix.Toolbox.Tools
{
    public interface IHttpClient : System.IDisposable
    {
        System.TimeSpan Timeout { get; set; }

        System.Uri BaseAddress { get; set; }
    }
}
