// Stand-in for Google Play services (Xamarin.GooglePlayServices Base, Basement, Auth and Location): always available and connected;
// sign-in asks the person at the host (AndroidHost.AnswerSignIn), fused locations are the host's fixes.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Runtime;

namespace Android.Gms.Common
{
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Completes at once because services are always present here; Play services may prompt the
        /// user to install or update.
        /// </summary>
        public Task MakeGooglePlayServicesAvailableAsync(Activity activity) => Task.CompletedTask;
    }

    public class ConnectionResult : Java.Lang.Object
    {
        /// <summary>
        /// ErrorCode is never set in this stub, so IsSuccess is always true.
        /// </summary>
        public bool IsSuccess => ErrorCode == 0;
        public bool HasResolution => false;
        public int ErrorCode { get; }
        public string ErrorMessage => null;

        public void StartResolutionForResult(Activity activity, int requestCode)
        {
        }
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object
    {
    }

    public interface IResult : IJavaObject
    {
    }

    public class Statuses : Java.Lang.Object, IResult
    {
        internal Statuses(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
        public string StatusMessage => null;
        public bool IsCanceled => StatusCode == 12501;
        public bool IsInterrupted => false;
        public bool HasResolution => false;

        public void StartResolutionForResult(Activity activity, int requestCode)
        {
        }
    }

    /// <summary>Every result is there at once.</summary>
    public class PendingResult : Java.Lang.Object
    {
        private readonly Java.Lang.Object result;

        internal PendingResult(Java.Lang.Object result)
        {
            this.result = result;
        }

        public bool IsDone => true;

        public Java.Lang.Object Get() => result;
    }

    public class OptionalPendingResult : PendingResult
    {
        internal OptionalPendingResult(Java.Lang.Object result) : base(result)
        {
        }
    }

    public static class PendingResultExtensions
    {
        public static Task<TResult> AsAsync<TResult>(this PendingResult self) where TResult : class, IJavaObject => Task.FromResult(self.Get() as TResult);
    }

    /// <summary>Connects at once; what it adds is kept.</summary>
    public class GoogleApiClient : Java.Lang.Object
    {
        private Action<Bundle> connected;

        /// <summary>
        /// OnConnected runs synchronously with a null bundle, inside Connect. The real client
        /// connects asynchronously and calls back later.
        /// </summary>
        public void Connect() => connected?.Invoke(null);

        public void Disconnect()
        {
        }

        public void StopAutoManage(Android.Support.V4.App.FragmentActivity activity)
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly GoogleApiClient client = new GoogleApiClient();

            public Builder(Context context)
            {
            }

            /// <summary>
            /// The API and its options are ignored; every API behaves as if added.
            /// </summary>
            public Builder AddApi(Api api, Java.Lang.Object options = null) => this;

            public Builder AddConnectionCallbacks(Action<Bundle> onConnected, Action<int> onConnectionSuspended = null)
            {
                client.connected += onConnected;
                return this;
            }

            public Builder AddOnConnectionFailedListener(Action<ConnectionResult> onConnectionFailed) => this;

            public Builder EnableAutoManage(Android.Support.V4.App.FragmentActivity activity, Action<ConnectionResult> onConnectionFailed) => this;

            public GoogleApiClient Build() => client;
        }
    }
}

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static readonly Android.Gms.Common.Apis.Api GOOGLE_SIGN_IN_API = new Android.Gms.Common.Apis.Api();

        public static GoogleSignInApi GoogleSignInApi { get; } = new GoogleSignInApi();
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions();

        public class Builder : Java.Lang.Object
        {
            public Builder(GoogleSignInOptions options)
            {
            }

            /// <summary>
            /// The server client id and the other requests are ignored. Build returns fresh
            /// options, and the sign-in result fills the token and names from the host's intent
            /// extras either way.
            /// </summary>
            public Builder RequestIdToken(string serverClientId) => this;

            public Builder RequestEmail() => this;

            public Builder RequestProfile() => this;

            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        public string IdToken { get; internal set; }
        /// <summary>
        /// Always null in this stub.
        /// </summary>
        public Android.Net.Uri PhotoUrl => null;
        public string Email { get; internal set; }
        public string GivenName { get; internal set; }
        public string FamilyName { get; internal set; }
    }

    public class GoogleSignInResult : Java.Lang.Object, IResult
    {
        internal GoogleSignInResult(GoogleSignInAccount account, int statusCode)
        {
            SignInAccount = account;
            Status = new Statuses(statusCode);
        }

        public bool IsSuccess => SignInAccount != null;
        public GoogleSignInAccount SignInAccount { get; }
        public Statuses Status { get; }
    }

    /// <summary>
    /// Silent sign-in gives back the account signed in last (until SignOut), else "sign-in required" (4). The sign-in intent
    /// (action <see cref="SignInAction"/>) is answered by the host with AndroidHost.AnswerSignIn; a cancel is status 12501.
    /// </summary>
    public class GoogleSignInApi : Java.Lang.Object
    {
        public const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";

        private GoogleSignInAccount account;

        public OptionalPendingResult SilentSignIn(GoogleApiClient client) => new OptionalPendingResult(new GoogleSignInResult(account, account == null ? 4 : 0));

        public Intent GetSignInIntent(GoogleApiClient client) => new Intent(SignInAction);

        public GoogleSignInResult GetSignInResultFromIntent(Intent data)
        {
            if (data?.GetStringExtra(AndroidHost.ExtraEmail) == null)
                return new GoogleSignInResult(null, 12501);
            account = new GoogleSignInAccount
            {
                IdToken = AndroidHost.ProviderToken(data),
                Email = data.GetStringExtra(AndroidHost.ExtraEmail),
                GivenName = data.GetStringExtra(AndroidHost.ExtraFirstName),
                FamilyName = data.GetStringExtra(AndroidHost.ExtraLastName)
            };
            return new GoogleSignInResult(account, 0);
        }

        public PendingResult SignOut(GoogleApiClient client)
        {
            account = null;
            return new PendingResult(new Statuses(0));
        }
    }
}

namespace Android.Gms.Location
{
    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Android.Locations.Location location);
    }

    public static class LocationServices
    {
        public static readonly Api API = new Api();

        public static FusedLocationProviderApi FusedLocationApi { get; } = new FusedLocationProviderApi();
    }

    /// <summary>The fixes the host gives (LocationManager.SetLocation), on the listener's looper.</summary>
    public class FusedLocationProviderApi : Java.Lang.Object
    {
        /// <summary>
        /// The request's interval, displacement and priority are ignored. Each fix the host sets
        /// goes to the listener.
        /// </summary>
        public void RequestLocationUpdates(GoogleApiClient client, LocationRequest request, ILocationListener listener, Looper looper) =>
            Android.Locations.LocationManager.Current.AddListener(listener, listener.OnLocationChanged, looper);

        public Task RemoveLocationUpdatesAsync(GoogleApiClient client, ILocationListener listener)
        {
            Android.Locations.LocationManager.Current.RemoveListener(listener);
            return Task.CompletedTask;
        }
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityBalancedPowerAccuracy = 102;

        public float SmallestDisplacement { get; private set; }
        public long Interval { get; private set; }
        public long FastestInterval { get; private set; }
        public long MaxWaitTime { get; private set; }
        public int Priority { get; private set; }

        public LocationRequest SetSmallestDisplacement(float meters) => Set(() => SmallestDisplacement = meters);

        public LocationRequest SetInterval(long millis) => Set(() => Interval = millis);

        public LocationRequest SetFastestInterval(long millis) => Set(() => FastestInterval = millis);

        public LocationRequest SetMaxWaitTime(long millis) => Set(() => MaxWaitTime = millis);

        public LocationRequest SetPriority(int priority) => Set(() => Priority = priority);

        private LocationRequest Set(Action set)
        {
            set();
            return this;
        }
    }
}
