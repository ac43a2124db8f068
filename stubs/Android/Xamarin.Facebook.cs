// Stand-in for the Facebook SDK (Xamarin.Facebook.Android, Xamarin.Facebook.Login): the login screen asks the person at the host
// (AndroidHost.AnswerSignIn); the token is one the replacement API accepts for that account, the "me" request answers from it
// (and the birthday the person gave).
using System;
using System.Collections.Generic;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Xamarin.Facebook.Login;

namespace Xamarin.Facebook
{
    public interface IFacebookCallback : IJavaObject
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public interface ICallbackManager : IJavaObject
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
    }

    /// <summary>Hands the login screen's answer to the callback that LoginManager registered.</summary>
    internal class CallbackManager : Java.Lang.Object, ICallbackManager
    {
        internal IFacebookCallback LoginCallback { get; set; }

        public bool OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode != LoginManager.RequestCode)
                return false;
            var email = data?.GetStringExtra(AndroidHost.ExtraEmail);
            if (resultCode != (int)Result.Ok || email == null)
            {
                LoginCallback?.OnCancel();
                return true;
            }
            AccessToken.CurrentAccessToken = new AccessToken(AndroidHost.ProviderToken(data), email,
                data.GetStringExtra(AndroidHost.ExtraFirstName), data.GetStringExtra(AndroidHost.ExtraLastName), data.GetStringExtra(AndroidHost.ExtraBirthday));
            LoginCallback?.OnSuccess(new LoginResult(AccessToken.CurrentAccessToken));
            return true;
        }
    }

    public class FacebookException : Java.Lang.RuntimeException
    {
        public FacebookException(string message) : base(message)
        {
        }
    }

    public class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token, string email, string firstName, string lastName, string birthday)
        {
            Token = token;
            Email = email;
            FirstName = firstName;
            LastName = lastName;
            Birthday = birthday;
            Expires = new Java.Util.Date(DateTimeOffset.UtcNow.AddDays(60).ToUnixTimeMilliseconds());
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string Token { get; }

        public Java.Util.Date Expires { get; }

        internal string Email { get; }
        internal string FirstName { get; }
        internal string LastName { get; }
        internal string Birthday { get; }
    }

    /// <summary>No profile server here: the current profile stays unknown and the app reads the names from the "me" request.</summary>
    public class Profile : Java.Lang.Object
    {
        private Profile()
        {
        }

        public static Profile CurrentProfile => null;

        public string FirstName => null;

        public string LastName => null;

        public static void FetchProfileForCurrentAccessToken()
        {
        }

        public global::Android.Net.Uri GetProfilePictureUri(int width, int height) => null;
    }

    public class GraphResponse : Java.Lang.Object
    {
        internal GraphResponse(Org.Json.JSONObject jsonObject)
        {
            JSONObject = jsonObject;
        }

        public Org.Json.JSONObject JSONObject { get; }
    }

    /// <summary>The "me" request, answered on the main thread with the account's e-mail, names and birthday (null: none given).</summary>
    public class GraphRequest : Java.Lang.Object
    {
        private readonly AccessToken accessToken;
        private readonly IGraphJSONObjectCallback callback;

        private GraphRequest(AccessToken accessToken, IGraphJSONObjectCallback callback)
        {
            this.accessToken = accessToken;
            this.callback = callback;
        }

        public Bundle Parameters { get; } = new Bundle();

        public static GraphRequest NewMeRequest(AccessToken accessToken, IGraphJSONObjectCallback callback) => new GraphRequest(accessToken, callback);

        /// <summary>
        /// Parameters, such as the requested fields, are ignored: the object always holds these
        /// four keys (a missing value is serialized as null) and no id, whereas the Graph API
        /// returns the fields asked for, together with the id.
        /// </summary>
        public void ExecuteAsync()
        {
            var me = new Org.Json.JSONObject(JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["email"] = accessToken.Email, ["first_name"] = accessToken.FirstName, ["last_name"] = accessToken.LastName, ["birthday"] = accessToken.Birthday
            }));
            Looper.MainLooper.Post(() => callback.OnCompleted(me, new GraphResponse(me)));
        }

        public interface IGraphJSONObjectCallback : IJavaObject
        {
            void OnCompleted(Org.Json.JSONObject jsonObject, GraphResponse response);
        }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken)
        {
            AccessToken = accessToken;
        }

        public AccessToken AccessToken { get; }
    }

    /// <summary>Login opens the screen (action <see cref="LoginAction"/>) for a result, which the host answers.</summary>
    public class LoginManager : Java.Lang.Object
    {
        public const string LoginAction = "com.facebook.LOGIN";
        internal const int RequestCode = 64206;

        private LoginManager()
        {
        }

        public static LoginManager Instance { get; } = new LoginManager();

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) => ((CallbackManager)callbackManager).LoginCallback = callback;

        /// <summary>
        /// The permissions are ignored and the intent carries none of them, so the login screen is
        /// not told which were asked for; the Facebook SDK passes them on as the requested scopes.
        /// </summary>
        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions) => activity.StartActivityForResult(new Intent(LoginAction), RequestCode);

        public void LogOut() => AccessToken.CurrentAccessToken = null;
    }
}
