/*
 * Wraps a Rest helper with one method per endpoint path. Each method posts its request object
 * through Post, which attaches the session's token unless the call is marked as not signed in.
 * When the server answers ClientUpdateRequired, Post clears the session with an upgrade-required
 * sign-in screen. Sign-in and account creation go through StartSession, which on success stores
 * the provider, email, secret, profile and token in UserSession. The client is handed to Rest as
 * its IRefreshAccessToken, so Rest can call TryRefreshAccessToken to sign in again with the stored
 * credentials.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Jalvarex.ApiModels.Entities;
using Jalvarex.ApiModels.Requests;
using Jalvarex.ApiModels.Responses;
using Jalvarex.ApiSharedPcl.Entities;
using Jalvarex.ApiSharedPcl.Requests;
using Jalvarex.ApiSharedPcl.Responses;
using Jalvarex.Lib.Models;
using Valvonix.Toolbox.Services;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Lib.Services
{
    /// <summary>
    /// The helmet service's REST API: every call is a POST of JSON, with the session's Bearer token when signed in.
    /// Sign-in and account creation open the session; on 401 the session signs in again once with its stored secret.
    /// </summary>
    public class ApiClient : IRefreshAccessToken
    {
        private readonly UserSession userSession;
        private readonly IHardwareInfo hardwareInfo;
        private readonly Rest rest;

        public ApiClient(UserSession userSession, IHardwareInfo hardwareInfo, string baseUrl, Func<HttpClient> createHttpClient, IBestLogger logger)
        {
            this.userSession = userSession;
            this.hardwareInfo = hardwareInfo;
            // Passing this lets Rest reach TryRefreshAccessToken. The two URLs below are plain
            // string concatenation, so baseUrl needs a trailing separator for them to be
            // sub-paths.
            rest = new Rest(createHttpClient, this, logger) { BaseAddress = new Uri(baseUrl) };
            UrlLink = baseUrl + "pages/";
            UrlSubscriptions = baseUrl + "subscriptions";
        }

        /// <summary>
        /// Same test as UserSession's own signed-in check: a non-blank token string.
        /// </summary>
        public bool HasUserSession => !string.IsNullOrWhiteSpace(userSession.AccessToken?.Token);

        public string UrlLink { get; }

        public string UrlSubscriptions { get; }

        public Task<AccountExistsApiResult> AccountExists(string email, CancellationToken cancel) =>
            Post<AccountExistsApiResult>("account/exists", new { Email = email }, cancel, false);

        public Task<TokenApiResult> SignInWithPassword(string email, string password, CancellationToken cancel) =>
            SignIn("password", email, password, cancel);

        public Task<TokenApiResult> SignInWithFacebook(UserInfo user, string idToken, CancellationToken cancel) =>
            SignIn("facebook", user.Email, idToken, cancel);

        public Task<TokenApiResult> SignInWithGoogle(UserInfo user, string idToken, CancellationToken cancel) =>
            SignIn("google", user.Email, idToken, cancel);

        public Task<TokenApiResult> CreateAccountWithPassword(UserInfo user, string password, CancellationToken cancel) =>
            CreateAccount(user, password, "password", cancel);

        public async Task<TokenApiResult> CreateAccount(UserInfo user, string secret, string provider, CancellationToken cancel)
        {
            var request = new CreateUserRequest { User = user, Auth = new AuthRequest { Type = provider, Secret = secret } };
            // A successful creation also signs the user in, because StartSession stores the
            // returned token in the session.
            return StartSession(provider, secret, await Post<TokenApiResult>("account/create", request, cancel, false).ConfigureAwait(false));
        }

        public Task<ApiResult> ResetPassword(string email, CancellationToken cancel) =>
            Post<ApiResult>("account/reset-password", new { Email = email }, cancel, false);

        public Task<ApiResult> RecoverPassword(string recoverPasswordSessionId, string newPassword, CancellationToken cancel) =>
            Post<ApiResult>("account/recover-password", new { SessionId = recoverPasswordSessionId, NewPassword = newPassword }, cancel, false);

        public async Task<ApiResult> ChangePassword(string currentPassword, string newPassword, CancellationToken cancel)
        {
            var request = new ChangePasswordReq { CurrentPassword = currentPassword, NewPassword = newPassword };
            var result = await Post<ApiResult>("account/change-password", request, cancel).ConfigureAwait(false);
            // Only on success is the stored secret replaced, so later silent sign-ins use the new
            // password. Create also saves the session and publishes a signed-in state again.
            if (result.IsSuccess)
                userSession.Create(userSession.Provider, userSession.Login, newPassword, userSession.User, userSession.AccessToken);
            return result;
        }

        /// <summary>
        /// Although the result carries token fields, it does not pass through StartSession, so the
        /// stored session is not changed here.
        /// </summary>
        public Task<TokenApiResult> RefreshUser(CancellationToken cancel) => Post<TokenApiResult>("user/get", null, cancel);

        public Task<ApiResult<SetUserInfoRequest>> SetUserInfo(UserInfo user, CancellationToken cancel) =>
            Post<ApiResult<SetUserInfoRequest>>("user/set", new SetUserInfoRequest { User = user }, cancel);

        public Task<EmergencyContactsApiResult> GetEmergencyContacts(CancellationToken cancel) =>
            Post<EmergencyContactsApiResult>("user/contacts/get", null, cancel);

        public Task<ApiResult> SetEmergencyContacts(List<Contact> contacts, CancellationToken cancel) =>
            Post<ApiResult>("user/contacts/set", new SetEmergencyContactsRequest { Contacts = contacts }, cancel);

        public Task<ResendSmsCodeApiResult> ResendSmsCode(CancellationToken cancel) =>
            Post<ResendSmsCodeApiResult>("user/phone/send-code", null, cancel);

        public Task<ValidateSmsCodeApiResult> ValidateSmsCode(string code, CancellationToken cancel) =>
            Post<ValidateSmsCodeApiResult>("user/phone/validate", new { Code = code }, cancel);

        public Task<ApiResult> SetPushToken(string pushToken, CancellationToken cancel) =>
            Post<ApiResult>("user/push-token", new SetPushTokenRequest { Target = TargetOs.Android, DeviceId = hardwareInfo.DeviceId, PushToken = pushToken }, cancel);

        public Task<FirmwareApiResult> Firmware(JalvarexDevice device, CancellationToken cancel) =>
            Post<FirmwareApiResult>("device/firmware", new FirmwareRequest { Device = device }, cancel);

        public Task<ApiResult> SetJalvarexDevice(JalvarexDevice device, CancellationToken cancel) =>
            Post<ApiResult>("device", new SetJalvarexDeviceRequest { Device = device }, cancel);

        public Task<ApiResult> SetTrip(Trip trip, CancellationToken cancel) =>
            Post<ApiResult>("trip", new SetTripRequest { Trip = trip }, cancel);

        public Task<ApiResult> SetTripPart(TripPart tripPart, CancellationToken cancel) =>
            Post<ApiResult>("trip/part", new SetTripPartRequest { TripPart = tripPart }, cancel);

        public Task<ApiResult> SetPositions(List<GeoPosition> positions, CancellationToken cancel) =>
            Post<ApiResult>("positions", new SetPositionRequest { Positions = positions }, cancel);

        public Task<ApiResult> SetSpeeds(List<Speed> speeds, CancellationToken cancel) =>
            Post<ApiResult>("speeds", new SetSpeedRequest { Speeds = speeds }, cancel);

        public Task<ApiResult> SetCrashAlert(CrashAlert crashAlert, CancellationToken cancel) =>
            Post<ApiResult>("crash-alert", new SetCrashAlertRequest { CrashAlert = crashAlert }, cancel);

        // Not traced: its trace lines would go to the remote log and be uploaded again, each time nesting the last upload's body.
        public Task<ApiResult> SetLogs(List<LogEntry> logEntries, CancellationToken cancel) =>
            Post<ApiResult>("logs", new SetLogRequest { LogEntries = logEntries }, cancel, logger: new Rest.NoLogger());

        // Rest calls this on a 401: sign in again with the stored provider, login and secret; when that fails the session is lost.
        public async Task<Tuple<bool, string>> TryRefreshAccessToken(CancellationToken cancel)
        {
            // Cancellation is the one failure that keeps the session, so a cancelled call does not
            // sign the user out. On success, StartSession has already stored the new token that is
            // returned here.
            var result = await SignIn(userSession.Provider, userSession.Login, userSession.Password, cancel).ConfigureAwait(false);
            if (!result.IsSuccess && !result.IsCancelled)
                userSession.ClearSession(true, false);
            return Tuple.Create(result.IsSuccess, result.AccessToken);
        }

        private async Task<TokenApiResult> SignIn(string provider, string email, string secret, CancellationToken cancel)
        {
            // The provider name is sent both as grant type and as auth type. The call is unsigned,
            // so no stale token goes with it.
            var request = new TokenRequest { GrantType = provider, Type = provider, Email = email, Secret = secret };
            return StartSession(provider, secret, await Post<TokenApiResult>("token", request, cancel, false).ConfigureAwait(false));
        }

        private TokenApiResult StartSession(string provider, string secret, TokenApiResult result)
        {
            // The email stored is the one from the server's user, not the one typed. The token's
            // expiry is copied as given.
            if (result.IsSuccess)
                userSession.Create(provider, result.User.Email, secret, result.User, new AuthToken { Provider = provider, Token = result.AccessToken, ExpiresUtc = result.ExpiresUtc });
            return result;
        }

        private async Task<T> Post<T>(string path, object request, CancellationToken cancel, bool signedIn = true, IBestLogger logger = null) where T : ApiResult, new()
        {
            // A null Logger is passed through as it is. Only SetLogs supplies its own.
            var options = new RequestOptions { PostParams = request, AccessToken = signedIn ? userSession.AccessToken?.Token : null, Logger = logger };
            var result = await rest.Request<T>(path, options, cancel).ConfigureAwait(false);
            // Checked on every result, including sign-in and account calls, so any endpoint can
            // end the session. The session is marked as not lost but as needing an upgrade.
            if (result.ErrorCode == ApiErrorCode.ClientUpdateRequired)
                userSession.ClearSession(false, true);
            return result;
        }
    }
}
