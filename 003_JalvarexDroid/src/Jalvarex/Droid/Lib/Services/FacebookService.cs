/*
 * Logs the user in through the Facebook Android SDK and turns the session into a
 * FacebookLoginResult. The constructor registers a single FacebookCallbackImpl with the shared
 * LoginManager and this service's callback manager. Login resets that callback, starts the login
 * from the current top activity and awaits the callback's task, which completes with true on
 * success and false on cancel or error. On success, MapUserToUserInfo sends a Graph "me" request,
 * turns its Java callback into a task through GraphJsonObjectCallback, and merges the JSON fields
 * with the cached Profile. Failures of any kind end as a null result.
 */
using Android.Runtime;
using Jalvarex.ApiModels.Entities;
using Jalvarex.Lib.Services;
using MvvmCross.Logging;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Valvonix.Toolbox.Tools;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;

namespace Jalvarex.Droid.Lib.Services
{
    /// <summary>
    /// Tells the Xamarin linker to keep every member of this class.
    /// </summary>
    [Preserve(AllMembers = true)]
    class FacebookService : IFacebookService
    {
        private readonly IMvxLog log;
        private readonly LoginManager lm;
        private readonly FacebookCallbackImpl facebookCallback;
        public ICallbackManager CallbackManager => callbackManager;

        /// <summary>
        /// Field initializers run before the constructor body, so the manager already exists when
        /// RegisterCallback uses it.
        /// </summary>
        private readonly ICallbackManager callbackManager = CallbackManagerFactory.Create();

        [Preserve]
        public FacebookService(IMvxLog logger)
        {
            log = logger;
            lm = LoginManager.Instance;
            facebookCallback = new FacebookCallbackImpl();
            // Registration happens once per service, and every Login call reuses the same callback
            // object. That reuse is why Login must call Reset first.
            lm.RegisterCallback(callbackManager, facebookCallback);
        }

        /// <summary>
        /// Returns null on cancel, on SDK error, when no access token exists afterwards, or on any
        /// exception thrown while mapping the profile.
        /// </summary>
        public async Task<FacebookLoginResult> Login()
        {
            try
            {
                // Without this reset, Done would be null before the first login, or still hold the
                // previous attempt's completed task, and the await below would not wait for the
                // new login.
                facebookCallback.Reset();

                var activity = MvvmCross.Mvx.Resolve<MvvmCross.Platforms.Android.IMvxAndroidCurrentTopActivity>().Activity;

                // The requested permissions match the email and birthday fields read later in
                // MapUserToUserInfo.
                lm.LogInWithReadPermissions(activity, new[] {"email", "public_profile", "user_birthday"});

                // waiting for callback
                var success = await facebookCallback.Done;
                if (!success)
                {
                    // A cancelled login also arrives here, and in that case LastError is still
                    // null after Reset.
                    log.Trace("{0}", facebookCallback.LastError.ToLongString());
                    return null;
                }
                return await MapUserToUserInfo(facebookCallback.LastSuccess);
            }
            catch (Exception e)
            {
                log.Error("FacebookLogin failed2 {0}", e.ToLongString());
                return null;
            }
        }

        public void Logout()
        {
            // The SDK is only asked to log out when a current session token exists.
            if (AccessToken.CurrentAccessToken != null)
                lm.LogOut();
        }

        /// <summary>
        /// Derives from Java.Lang.Object so the SDK can call it from Java. TrySetResult lets only
        /// the first outcome after a Reset count, and callbacks that arrive before any Reset are
        /// ignored through the null-conditional on done.
        /// </summary>
        class FacebookCallbackImpl : Java.Lang.Object, IFacebookCallback // facebook callback
        {
            private TaskCompletionSource<bool> done;
            public FacebookException LastError { get; private set; }
            public LoginResult LastSuccess { get; private set; }
            public Task<bool> Done => done?.Task;

            void IFacebookCallback.OnCancel()
            {
                done?.TrySetResult(false);
            }

            void IFacebookCallback.OnError(FacebookException error)
            {
                this.LastError = error;
                done?.TrySetResult(false);
            }

            void IFacebookCallback.OnSuccess(Java.Lang.Object result)
            {
                this.LastSuccess = result as LoginResult;
                done?.TrySetResult(true);
            }

            public void Reset()
            {
                done = new TaskCompletionSource<bool>();
                LastSuccess = null;
                LastError = null;
            }
        }

        /// <summary>
        /// Offers both a constructor action and an OnResponse event. MapUserToUserInfo uses the
        /// parameterless constructor and the event.
        /// </summary>
        private class GraphJsonObjectCallback : Java.Lang.Object, GraphRequest.IGraphJSONObjectCallback
        {
            private readonly Action<Org.Json.JSONObject, GraphResponse> onCompletedAction;

            public event EventHandler<ResponseEventArgs> OnResponse;

            public GraphJsonObjectCallback()
            {
            }

            public GraphJsonObjectCallback(Action<Org.Json.JSONObject, GraphResponse> onCompleted)
            {
                onCompletedAction = onCompleted;
            }

            public void OnCompleted(Org.Json.JSONObject jsonObject, GraphResponse response)
            {
                onCompletedAction?.Invoke(jsonObject, response);
                OnResponse?.Invoke(this, new ResponseEventArgs(jsonObject, response));
            }

            public class ResponseEventArgs : EventArgs
            {
                public Org.Json.JSONObject JsonObject { get; }
                public GraphResponse Response { get; }

                public ResponseEventArgs(Org.Json.JSONObject jsonObject, GraphResponse response)
                {
                    this.JsonObject = jsonObject;
                    this.Response = response;
                }
            }
        }

        private async Task<FacebookLoginResult> MapUserToUserInfo(LoginResult loginResult = null)
        {
            // The picture is one third of the screen width, rounded down; for example, 1080 px
            // gives 360.
            var profilePictureWidth = (int)Math.Floor(global::Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels / 3f);
 
            var accessToken = AccessToken.CurrentAccessToken;
            if (accessToken==null)
                return null;

            var profile = Profile.CurrentProfile;
            if (profile == null)
            {
                // If the profile read right after the fetch is still null, the Graph JSON values
                // below supply the name and photo.
                Profile.FetchProfileForCurrentAccessToken();
                profile = Profile.CurrentProfile;
            }

            // Profile info
            var tcs = new TaskCompletionSource<GraphJsonObjectCallback.ResponseEventArgs>();

            var callback = new GraphJsonObjectCallback();
            callback.OnResponse += (sender, args) => tcs.TrySetResult(args);

            // Disposing the request wrapper does not cancel the response. The callback object
            // stays alive until it is disposed after the await.
            using (var request = GraphRequest.NewMeRequest(accessToken, callback))
            {
                request.Parameters.PutString("fields", "email,birthday,first_name,last_name,gender,picture");
                request.ExecuteAsync();
            }

            // There is no timeout, so this waits until the Graph callback fires.
            var result = await tcs.Task;
            
            callback.Dispose();
            var response = result.Response;
            // Any exception thrown while reading this JSON propagates to the catch in Login, which
            // returns null.
            var jsonResult = response.JSONObject;

            string email = jsonResult.IsNull("email") ? null : jsonResult.GetString("email");
            string birthdayStr = jsonResult.IsNull("birthday") ? null : jsonResult.GetString("birthday");
            // DateTime.Now is only an initial value; DateOfBirth uses the parsed date only when
            // parsing succeeded.
            DateTime dateOfBirth = DateTime.Now;
            // The en-US culture reads dates month first, so "01/31/1990" parses as 31 January
            // 1990.
            bool dateOfBirthParsed = birthdayStr!=null && System.DateTime.TryParse(birthdayStr, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out dateOfBirth);

            string firstName = jsonResult.IsNull("first_name") ? null : jsonResult.GetString("first_name");
            string lastName = jsonResult.IsNull("last_name") ? null : jsonResult.GetString("last_name");

            // Set to null if picture, picture.data or picture.data.url is missing at any level.
            string photoUrl = jsonResult.IsNull("picture") || jsonResult.GetJSONObject("picture").IsNull("data")
                                                           || jsonResult.GetJSONObject("picture").GetJSONObject("data").IsNull("url") ? null : jsonResult.GetJSONObject("picture").GetJSONObject("data").GetString("url");
            string gender = jsonResult.IsNull("gender") ? null : jsonResult.GetString("gender");

            // Values from the cached Profile win over the JSON ones. A gender of "male" maps to M,
            // "female" to F, and anything else, including null, to Unknown.
            return new FacebookLoginResult
            {
                IdToken = accessToken.Token,
                IdTokenExpireDate = accessToken.Expires.ToDateTimeOffset(),
                Photo = profile?.GetProfilePictureUri(profilePictureWidth, profilePictureWidth).ToString() ?? photoUrl,
                User = new UserInfo
                {
                    Email = email,
                    FirstName = profile?.FirstName ?? firstName,
                    LastName = profile?.LastName ?? lastName,
                    DateOfBirth = dateOfBirthParsed ? dateOfBirth : (DateTime?)null,
                    Civility = gender == "male" ? UserCivility.M : gender == "female" ? UserCivility.F : UserCivility.Unknown
                }
            };
        }
    }
}
