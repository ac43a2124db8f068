/*
 * Error codes for API results: zero is success and every other value is negative, which
 * ApiResult.IsSuccess relies on.
 */
namespace Valvonix.Toolbox.Tools
{
    public enum ApiErrorCode
    {
        #region Some technical errors - negative

        /// <summary>
        /// Several names alias the same value, e.g. TaskCanceledException equals Cancelled (-2), so
        /// both names compare equal.
        /// </summary>
        NotFound = -5,
        WebException = -4,
        BadJson = -3,
        Cancelled = -2,
        Generic = -1,
        TaskCanceledException = Cancelled,
        RestNotFoundException = NotFound,
        JsonReaderException = BadJson,
        NetworkError = WebException,
        UnknownError = Generic,

        #endregion
        
        #region Validation OK - positive

        Success = 0,

        #endregion

       
        #region Errors validated but as expected by the server - another negative value

        SignInUserInvalidCredentials = -999,

        UnknownUser = -998,

        #endregion

        ClientUpdateRequired = -800,
    }
}
