namespace Valvonix.Toolbox.Services
{
    /// <summary>
    /// Unknown is first, so an unset value still lets http requests be attempted.
    /// </summary>
    public enum InternetReachability
    {
        /// <summary>
        /// We don't know, will anyway try to send an http request
        /// </summary>
        Unknown,

        /// <summary>
        /// Sure there is no internet, will not attempt to send http request
        /// </summary>
        NotReachable,

        Cellular,

        Wifi,
        Other
    }
}
