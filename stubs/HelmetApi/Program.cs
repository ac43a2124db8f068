// Replacement of the helmet service's REST API (https://api.helmetservice.example/), a server that can't be had here: data in memory, per run.
//
// Start: dotnet run --project stubs/HelmetApi -- --urls http://127.0.0.1:5080
// Settings (command line --Name value, or environment variable Name): TokenLifetimeSeconds (default 3600),
// SmsCodeLifetimeSeconds (default 300), MinimumClientVersion (e.g. 6.0; unset by default): every operation answers -800
// ClientUpdateRequired to a client whose header "x-client: <name>-<version>" (the app sends contoso-mspcl-5.11) is older.
//
// Every operation is a POST of a JSON body with PascalCase names (Newtonsoft.Json, integer enums, a missing field is its
// default) and answers 200 + application/json; a business error has a negative ErrorCode and an ErrorText.
// "Bearer" operations answer 401 when the header "Authorization: Bearer <access token>" is missing, wrong or expired.
//
// | path                           | auth   | request model                                    | response model                    |
// |--------------------------------|--------|--------------------------------------------------|-----------------------------------|
// | POST account/exists            | -      | EmailRequest {Email}                             | AccountExistsApiResult            |
// | POST token                     | -      | TokenRequest                                     | TokenApiResult                    |
// | POST account/create            | -      | CreateUserRequest                                | TokenApiResult (IsNewUser = true) |
// | POST account/reset-password    | -      | EmailRequest {Email}                             | ApiResult                         |
// | POST account/recover-password  | -      | RecoverPasswordRequest {SessionId, NewPassword}  | ApiResult                         |
// | POST account/change-password   | Bearer | ChangePasswordReq                                | ApiResult                         |
// | POST user/get                  | Bearer | (no body)                                        | TokenApiResult (only User set)    |
// | POST user/set                  | Bearer | SetUserInfoRequest                               | ApiResult<SetUserInfoRequest>     |
// | POST user/contacts/get         | Bearer | (no body)                                        | EmergencyContactsApiResult        |
// | POST user/contacts/set         | Bearer | SetEmergencyContactsRequest                      | ApiResult                         |
// | POST user/phone/send-code      | Bearer | (no body)                                        | ResendSmsCodeApiResult            |
// | POST user/phone/validate       | Bearer | CodeRequest {Code}                               | ValidateSmsCodeApiResult          |
// | POST user/push-token           | Bearer | SetPushTokenRequest                              | ApiResult                         |
// | POST device                    | Bearer | SetJalvarexDeviceRequest                         | ApiResult                         |
// | POST device/firmware           | Bearer | FirmwareRequest                                  | FirmwareApiResult                 |
// | POST trip                      | Bearer | SetTripRequest                                   | ApiResult                         |
// | POST trip/part                 | Bearer | SetTripPartRequest                               | ApiResult                         |
// | POST positions                 | Bearer | SetPositionRequest                               | ApiResult                         |
// | POST speeds                    | Bearer | SetSpeedRequest                                  | ApiResult                         |
// | POST crash-alert               | Bearer | SetCrashAlertRequest                             | ApiResult                         |
// | POST logs                      | Bearer | SetLogRequest                                    | ApiResult                         |
// | POST cms/set-infos             | -      | SetInfosRequest (back office: tests only)        | ApiResult                         |
// | POST cms/set-subscription      | -      | SetSubscriptionRequest (DateEnd null: no end)    | ApiResult                         |
// | POST cms/cancel-subscription   | -      | CancelSubscriptionRequest                        | ApiResult                         |
// | POST cms/set-phone-validated   | -      | SetPhoneValidatedRequest                         | ApiResult                         |
// | POST cms/delete-test-user      | -      | DeleteTestUserReq                                | ApiResult                         |
// | GET  pages/Terms, pages/UsageTerms, pages/Confidentiality | - | -                       | text/html (UrlLink = base + "pages/") |
// | GET  subscriptions             | -      | -                                                | text/html (UrlSubscriptions)      |
//
// TokenRequest.Type (or grant_type when Type is missing) and CreateUserRequest.Auth.Type: "password" (client_secret is the
// password, at least 8 characters), "facebook" or "google" (client_secret is the provider token).
// Provider token, as the Facebook and Google sign-in stand-ins make it: base64 (standard alphabet) of the UTF-8 JSON
// {"Email":"…","FirstName":"…","LastName":"…"}; the server trusts it and matches the account by that e-mail.
// Access token: 64 hex digits, valid TokenLifetimeSeconds. Reset password: makes a recovery session id (64 hex digits, one use,
// valid one hour) and prints the link jalvarex://recover-password?id=<id> on the console. The SMS code (6 digits) is printed there too,
// and each trip, trip part, new position, helmet (device) and log line received.
// Firmware: the highest firmware/<version>.zip; sent when the device's FirmwareVersion is lower ("0.0.0" or unreadable: always),
// Required when its major number is lower; FirmwareOptions are always sent.
// Errors: -800 ClientUpdateRequired (see MinimumClientVersion), -998 UnknownUser (no account for the e-mail), -999 SignInUserInvalidCredentials (wrong password or provider token),
// -1 Generic (missing, invalid or too long field, short password, e-mail already used, unknown recovery session).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Jalvarex.ApiModels.Entities;
using Jalvarex.ApiModels.Requests;
using Jalvarex.ApiModels.Requests.Cms;
using Jalvarex.ApiModels.Responses;
using Jalvarex.ApiSharedPcl.Entities;
using Jalvarex.ApiSharedPcl.Requests;
using Jalvarex.ApiSharedPcl.Responses;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Valvonix.Toolbox.Tools;

// Serves the helmet API from a minimal ASP.NET Core app whose POST routes are all registered
// through Post. Post reads the JSON body, and a body that deserializes to null becomes a new
// request object. It then checks the x-client version before the bearer token, so an outdated
// client gets -800 even without a token. Only then does it call the route's handler and write the
// handler's result as JSON. Each handler runs inside one lock on the accounts dictionary, so the
// accounts, access tokens and recovery sessions, kept only in memory, are never touched by two
// requests at once. Sign-in, account creation and password reset get random ids from NewSession.
// Find accepts an id only while it is unexpired and its account is still the one stored for that
// e-mail, so deleting an account ends its sessions; otherwise Find removes the id. Firmware
// answers compare the device's version with the highest-numbered zip, read once at start-up.
var app = WebApplication.CreateBuilder(args).Build();
var tokenLifetime = TimeSpan.FromSeconds(app.Configuration.GetValue("TokenLifetimeSeconds", 3600));
var smsCodeLifetime = TimeSpan.FromSeconds(app.Configuration.GetValue("SmsCodeLifetimeSeconds", 300));
var minimumClientVersion = app.Configuration.GetValue<string>("MinimumClientVersion") is { } minimum ? Version.Parse(minimum) : null;
var firmwareFile = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "firmware"), "*.zip")
                            .OrderBy(f => Version.Parse(Path.GetFileNameWithoutExtension(f))).Last();
var firmwareVersion = Version.Parse(Path.GetFileNameWithoutExtension(firmwareFile));
var firmware = File.ReadAllBytes(firmwareFile);
var jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

var accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
var tokens = new Dictionary<string, (Account Account, DateTime ExpiresUtc)>();
var recoveries = new Dictionary<string, (Account Account, DateTime ExpiresUtc)>();

void Post<TRequest>(string path, bool signedIn, Func<TRequest, Account, object> handle) where TRequest : new()
{
    app.MapPost(path, async context =>
    {
        var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
        var request = JsonConvert.DeserializeObject<TRequest>(body) ?? new TRequest();
        var authorization = context.Request.Headers.Authorization.ToString();
        var client = context.Request.Headers["x-client"].ToString();
        string json;
        lock (accounts)
        {
            var account = signedIn && authorization.StartsWith("Bearer ") ? Find(tokens, authorization.Substring(7).Trim()) : null;
            if (minimumClientVersion != null && !(Version.TryParse(client.Substring(client.LastIndexOf('-') + 1), out var version) && version >= minimumClientVersion))
            {
                json = JsonConvert.SerializeObject(Error(ApiErrorCode.ClientUpdateRequired, "client update required"), jsonSettings);
            }
            else if (signedIn && account == null)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                json = "{\"errors\":{\"message\":\"missing, wrong or expired token\"}}";
            }
            else
            {
                json = JsonConvert.SerializeObject(handle(request, account), jsonSettings);
            }
        }

        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(json);
    });
}

Account Find(Dictionary<string, (Account Account, DateTime ExpiresUtc)> sessions, string id)
{
    if (id == null || !sessions.TryGetValue(id, out var session))
        return null;
    if (session.ExpiresUtc > DateTime.UtcNow && accounts.TryGetValue(session.Account.User.Email, out var account) && account == session.Account)
        return account;
    sessions.Remove(id);
    return null;
}

string NewSession(Dictionary<string, (Account Account, DateTime ExpiresUtc)> sessions, Account account, TimeSpan lifetime)
{
    var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
    sessions[id] = (account, DateTime.UtcNow + lifetime);
    return id;
}

TokenApiResult SignIn(Account account, bool isNewUser)
{
    var token = NewSession(tokens, account, tokenLifetime);
    return new TokenApiResult { AccessToken = token, ExpiresUtc = tokens[token].ExpiresUtc, User = account.User, IsNewUser = isNewUser };
}

static ApiResult Error(ApiErrorCode code, string text) => new ApiResult(text, code);

static bool IsValidEmail(string email) =>
    !string.IsNullOrWhiteSpace(email) && MailAddress.TryCreate(email, out var address) && address.Address == email && address.Host.Contains('.');

static string ProviderEmail(string token)
{
    try
    {
        var email = JsonConvert.DeserializeObject<UserInfo>(Encoding.UTF8.GetString(Convert.FromBase64String(token ?? "")))?.Email;
        return IsValidEmail(email) ? email : null;
    }
    catch (Exception)
    {
        return null;
    }
}

static string CheckUser(UserInfo user) =>
    user == null
        ? "User is missing"
        : new object[] { user, user.VehiculeInfo }
          .Where(item => item != null)
          .SelectMany(item => item.GetType().GetProperties(), (item, property) => (item, property))
          .Where(p => p.property.GetCustomAttribute<SQLite.MaxLengthAttribute>() is { } max && (p.property.GetValue(p.item) as string)?.Length > max.Value)
          .Select(p => $"{p.property.Name} is too long")
          .FirstOrDefault();

static string CheckPassword(string password) => password == null || password.Length < 8 ? "the password must have at least 8 characters" : null;

Post<EmailRequest>("account/exists", false, (request, _) =>
    IsValidEmail(request.Email) && request.Email.Length <= 200
        ? new AccountExistsApiResult { AccountExists = accounts.ContainsKey(request.Email) }
        : new AccountExistsApiResult { IsEmailInvalid = true });

Post<TokenRequest>("token", false, (request, _) =>
{
    var type = request.Type ?? request.GrantType;
    if (type == "password")
    {
        if (request.Email == null || !accounts.TryGetValue(request.Email, out var account))
            return Error(ApiErrorCode.UnknownUser, "unknown user");
        return account.IsPassword(request.Secret) ? SignIn(account, false) : Error(ApiErrorCode.SignInUserInvalidCredentials, "wrong password");
    }

    if (type != "facebook" && type != "google")
        return Error(ApiErrorCode.Generic, $"unknown sign-in type {type}");
    var email = ProviderEmail(request.Secret);
    if (email == null || (!string.IsNullOrEmpty(request.Email) && !string.Equals(email, request.Email, StringComparison.OrdinalIgnoreCase)))
        return Error(ApiErrorCode.SignInUserInvalidCredentials, $"invalid {type} token");
    return accounts.TryGetValue(email, out var known) ? SignIn(known, false) : Error(ApiErrorCode.UnknownUser, "unknown user");
});

Post<CreateUserRequest>("account/create", false, (request, _) =>
{
    var user = request.User;
    var auth = request.Auth ?? new AuthRequest();
    var error = CheckUser(user) ?? (auth.Type == "password" ? CheckPassword(auth.Secret) : null);
    if (error != null)
        return Error(ApiErrorCode.Generic, error);
    if (auth.Type == "facebook" || auth.Type == "google")
    {
        var email = ProviderEmail(auth.Secret);
        if (email == null || (!string.IsNullOrEmpty(user.Email) && !string.Equals(email, user.Email, StringComparison.OrdinalIgnoreCase)))
            return Error(ApiErrorCode.SignInUserInvalidCredentials, $"invalid {auth.Type} token");
        user.Email = email;
    }
    else if (auth.Type != "password")
    {
        return Error(ApiErrorCode.Generic, $"unknown sign-up type {auth.Type}");
    }

    if (!IsValidEmail(user.Email))
        return Error(ApiErrorCode.Generic, "Email is invalid");
    if (accounts.ContainsKey(user.Email))
        return Error(ApiErrorCode.Generic, "an account already exists for this e-mail");
    var account = new Account(user.Email);
    account.SetInfo(user);
    if (auth.Type == "password")
        account.SetPassword(auth.Secret);
    accounts[user.Email] = account;
    return SignIn(account, true);
});

Post<EmailRequest>("account/reset-password", false, (request, _) =>
{
    if (request.Email == null || !accounts.TryGetValue(request.Email, out var account))
        return Error(ApiErrorCode.UnknownUser, "unknown user");
    var id = NewSession(recoveries, account, TimeSpan.FromHours(1));
    Console.WriteLine($"Password reset mail to {account.User.Email}: jalvarex://recover-password?id={id}");
    return new ApiResult();
});

Post<RecoverPasswordRequest>("account/recover-password", false, (request, _) =>
{
    var account = Find(recoveries, request.SessionId);
    var error = account == null ? "unknown or expired recovery session" : CheckPassword(request.NewPassword);
    if (error != null)
        return Error(ApiErrorCode.Generic, error);
    account.SetPassword(request.NewPassword);
    recoveries.Remove(request.SessionId);
    return new ApiResult();
});

Post<ChangePasswordReq>("account/change-password", true, (request, account) =>
{
    if (!account.IsPassword(request.CurrentPassword))
        return Error(ApiErrorCode.SignInUserInvalidCredentials, "wrong current password");
    var error = CheckPassword(request.NewPassword);
    if (error != null)
        return Error(ApiErrorCode.Generic, error);
    account.SetPassword(request.NewPassword);
    return new ApiResult();
});

Post<object>("user/get", true, (_, account) => new TokenApiResult { User = account.User });

Post<SetUserInfoRequest>("user/set", true, (request, account) =>
{
    var error = CheckUser(request.User);
    if (error != null)
        return Error(ApiErrorCode.Generic, error);
    account.SetInfo(request.User);
    return new ApiResult<SetUserInfoRequest>(new SetUserInfoRequest { User = account.User });
});

Post<object>("user/contacts/get", true, (_, account) => new EmergencyContactsApiResult { Contacts = account.User.Contacts });

Post<SetEmergencyContactsRequest>("user/contacts/set", true, (request, account) =>
{
    account.User.Contacts = (request.Contacts ?? new List<Contact>()).OrderBy(c => c.Order).ToList();
    return new ApiResult();
});

Post<object>("user/phone/send-code", true, (_, account) =>
{
    var user = account.User;
    if (user.IsPhoneConfirmed)
        return new ResendSmsCodeApiResult { IsAlreadyConfirmed = true };
    if (string.IsNullOrWhiteSpace(user.Phone))
        return Error(ApiErrorCode.Generic, "no phone number");
    account.SmsCode = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
    user.DatePhoneValidationExpires = DateTimeOffset.Now + smsCodeLifetime;
    Console.WriteLine($"SMS to {user.Phone}: your Jalvarex code is {account.SmsCode} (valid until {user.DatePhoneValidationExpires:T})");
    return new ResendSmsCodeApiResult { DatePhoneValidationExpires = user.DatePhoneValidationExpires };
});

Post<CodeRequest>("user/phone/validate", true, (request, account) =>
{
    if (account.SmsCode == null || account.User.DatePhoneValidationExpires < DateTimeOffset.Now)
        return new ValidateSmsCodeApiResult { IsCodeExpired = true };
    if (request.Code != account.SmsCode)
        return new ValidateSmsCodeApiResult();
    account.User.IsPhoneConfirmed = true;
    account.SmsCode = null;
    return new ValidateSmsCodeApiResult { IsCodeValid = true };
});

Post<SetPushTokenRequest>("user/push-token", true, (request, account) =>
{
    account.PushTokens[request.DeviceId ?? ""] = request;
    return new ApiResult();
});

Post<SetJalvarexDeviceRequest>("device", true, (request, account) =>
{
    if (request.Device?.MacAddress == null)
        return Error(ApiErrorCode.Generic, "Device is missing");
    account.Devices[request.Device.MacAddress] = request.Device;
    var device = request.Device;
    Console.WriteLine($"Helmet {device.MacAddress} of {account.User.Email}: {device.Model}, firmware {device.FirmwareVersion}, hardware {device.HardwareVersion}, serial {device.Serial}");
    return new ApiResult();
});

Post<FirmwareRequest>("device/firmware", true, (request, _) =>
{
    if (request.Device == null)
        return Error(ApiErrorCode.Generic, "Device is missing");
    var result = new FirmwareApiResult { FirmwareOptions = new FirmwareOptions { Estimate1 = 1500, Estimate2 = 300, Inclination = 60 } };
    var version = Version.TryParse(request.Device.FirmwareVersion, out var v) ? v : new Version(0, 0, 0);
    if (version < firmwareVersion)
    {
        result.Firmware = firmware;
        result.Required = version.Major < firmwareVersion.Major;
    }

    return result;
});

Post<SetTripRequest>("trip", true, (request, account) => Upsert(account.Trips, request.Trip?.UniqueId, request.Trip,
    $"Trip {request.Trip?.UniqueId} of {account.User.Email}: {(request.Trip?.DateEnd == null ? "running" : $"ended, {request.Trip.EndCause}")}"));

Post<SetTripPartRequest>("trip/part", true, (request, account) => Upsert(account.TripParts, request.TripPart?.UniqueId, request.TripPart,
    $"Trip part {request.TripPart?.UniqueId} of trip {request.TripPart?.TripUniqueId}: {request.TripPart?.Distance} m, {(request.TripPart?.DateEnd == null ? "running" : "ended")}"));

Post<SetPositionRequest>("positions", true, (request, account) =>
{
    foreach (var position in request.Positions ?? new List<GeoPosition>())
    {
        if (account.Positions.TryAdd(position.UniqueId, position))
            Console.WriteLine(FormattableString.Invariant($"Position {position.Latitude}, {position.Longitude} of trip {position.TripUniqueId}"));
    }
    return new ApiResult();
});

Post<SetSpeedRequest>("speeds", true, (request, account) =>
{
    foreach (var speed in request.Speeds ?? new List<Speed>())
        account.Speeds.TryAdd(speed.UniqueId, speed);
    return new ApiResult();
});

Post<SetCrashAlertRequest>("crash-alert", true, (request, account) =>
{
    var alert = request.CrashAlert;
    if (alert == null)
        return Error(ApiErrorCode.Generic, "CrashAlert is missing");
    account.CrashAlerts.TryGetValue(alert.UniqueId, out var known);
    account.CrashAlerts[alert.UniqueId] = alert;
    var user = account.User;
    if (known == null && !alert.IsCancelled)
    {
        var position = alert.LastGeoPositions?.OrderBy(p => p.DateCreated).LastOrDefault();
        foreach (var contact in user.Contacts.Where(c => c.IsCrashNotificationEnabled))
            Console.WriteLine($"Crash alert of {user.FirstName} {user.LastName} ({user.Email}) sent to {contact.FirstName} {contact.LastName} {contact.Phone} {contact.Email}"
                              + (contact.IsLocationShared && position != null ? $", at {position.Latitude}, {position.Longitude}" : ""));
        if (user.HasValidSubscription)
            Console.WriteLine($"Crash alert of {user.Email} passed to the eCall service (language {user.EcallLanguage})");
    }
    else if (alert.IsCancelled && known?.IsCancelled == false)
    {
        Console.WriteLine($"Crash alert of {user.Email} cancelled");
    }

    return new ApiResult();
});

Post<SetLogRequest>("logs", true, (request, account) =>
{
    foreach (var entry in request.LogEntries ?? new List<LogEntry>())
        if (account.Logs.TryAdd((entry.Id, entry.Date), entry))
            Console.WriteLine($"Log of {account.User.Email}: {entry.Message}");
    return new ApiResult();
});

Post<SetInfosRequest>("cms/set-infos", false, (request, _) =>
{
    var error = CheckUser(request.User) ?? (IsValidEmail(request.User.Email) ? null : "Email is invalid")
                ?? (request.Auth?.Type == "password" ? CheckPassword(request.Auth.Secret) : null);
    if (error != null)
        return Error(ApiErrorCode.Generic, error);
    if (!accounts.TryGetValue(request.User.Email, out var account))
        accounts[request.User.Email] = account = new Account(request.User.Email);
    account.SetInfo(request.User);
    account.User.Claims = request.User.Claims;
    if (request.Auth?.Type == "password")
        account.SetPassword(request.Auth.Secret);
    return new ApiResult();
});

Post<SetSubscriptionRequest>("cms/set-subscription", false, (request, _) =>
    OnUser(request.Email, user => user.Subscription = new SubscriptionInfo
    {
        DateStart = request.DateBegin ?? DateTimeOffset.Now,
        DateEnd = request.DateEnd ?? DateTimeOffset.MaxValue
    }));

Post<CancelSubscriptionRequest>("cms/cancel-subscription", false, (request, _) =>
    OnUser(request.Email, user => user.Subscription = null));

Post<SetPhoneValidatedRequest>("cms/set-phone-validated", false, (request, _) =>
    OnUser(request.Email, user => user.IsPhoneConfirmed = request.IsValidated));

Post<DeleteTestUserReq>("cms/delete-test-user", false, (request, _) =>
    OnUser(request.Email, user => accounts.Remove(user.Email)));

ApiResult OnUser(string email, Action<UserInfo> change)
{
    if (email == null || !accounts.TryGetValue(email, out var account))
        return Error(ApiErrorCode.UnknownUser, "unknown user");
    change(account.User);
    return new ApiResult();
}

static ApiResult Upsert<T>(Dictionary<Guid, T> items, Guid? uniqueId, T item, string received)
{
    if (uniqueId == null)
        return Error(ApiErrorCode.Generic, $"{typeof(T).Name} is missing");
    items[uniqueId.Value] = item;
    Console.WriteLine(received);
    return new ApiResult();
}

var pages = new Dictionary<string, string>
{
    ["Terms"] = "Terms of service",
    ["UsageTerms"] = "Terms of use",
    ["Confidentiality"] = "Privacy policy",
    ["subscriptions"] = "Subscriptions",
};

IResult Page(string name) =>
    pages.TryGetValue(name, out var title)
        ? Results.Content($"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1>"
                          + "<p>Jalvarex helmet service, replacement server of this machine.</p></body></html>", "text/html", Encoding.UTF8)
        : Results.NotFound();

app.MapGet("pages/{name}", (string name) => Page(name));
app.MapGet("subscriptions", () => Page("subscriptions"));
app.Run();

class EmailRequest
{
    public string Email { get; set; }
}

class CodeRequest
{
    public string Code { get; set; }
}

class RecoverPasswordRequest
{
    public string SessionId { get; set; }

    public string NewPassword { get; set; }
}

class Account
{
    private byte[] passwordSalt;
    private byte[] passwordHash;

    public Account(string email) => User = new UserInfo { Email = email, Contacts = new List<Contact>() };

    public UserInfo User { get; }
    public string SmsCode { get; set; }
    public Dictionary<string, SetPushTokenRequest> PushTokens { get; } = new Dictionary<string, SetPushTokenRequest>();
    public Dictionary<string, JalvarexDevice> Devices { get; } = new Dictionary<string, JalvarexDevice>();
    public Dictionary<Guid, Trip> Trips { get; } = new Dictionary<Guid, Trip>();
    public Dictionary<Guid, TripPart> TripParts { get; } = new Dictionary<Guid, TripPart>();
    public Dictionary<Guid, GeoPosition> Positions { get; } = new Dictionary<Guid, GeoPosition>();
    public Dictionary<Guid, Speed> Speeds { get; } = new Dictionary<Guid, Speed>();
    public Dictionary<Guid, CrashAlert> CrashAlerts { get; } = new Dictionary<Guid, CrashAlert>();
    public Dictionary<(int, DateTimeOffset), LogEntry> Logs { get; } = new Dictionary<(int, DateTimeOffset), LogEntry>();

    public void SetPassword(string password)
    {
        passwordSalt = RandomNumberGenerator.GetBytes(16);
        passwordHash = Hash(password, passwordSalt);
    }

    public bool IsPassword(string password) =>
        passwordHash != null && password != null && CryptographicOperations.FixedTimeEquals(passwordHash, Hash(password, passwordSalt));

    private static byte[] Hash(string password, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);

    // The fields the user edits; e-mail, subscription, claims, phone confirmation and contacts stay the server's.
    public void SetInfo(UserInfo info)
    {
        if (info.Phone != User.Phone)
        {
            User.IsPhoneConfirmed = false;
            User.DatePhoneValidationExpires = null;
            SmsCode = null;
        }

        User.Civility = info.Civility;
        User.FirstName = info.FirstName;
        User.LastName = info.LastName;
        User.DisplayName = info.DisplayName;
        User.DateOfBirth = info.DateOfBirth;
        User.Phone = info.Phone;
        User.EcallLanguage = info.EcallLanguage;
        User.Language = info.Language;
        User.MedicalInfo = info.MedicalInfo ?? new MedicalInfo();
        User.PostalAddress = info.PostalAddress ?? new PostalAddress();
        User.VehiculeInfo = info.VehiculeInfo ?? new VehiculeInfo();
    }
}
