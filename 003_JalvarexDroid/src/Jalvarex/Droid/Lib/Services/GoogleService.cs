/*
 * Wraps Google Sign-In on a GoogleApiClient for login and logout. Login first tries a silent
 * sign-in and, in interactive mode, falls back to the Google sign-in activity. Results from the
 * activities it starts come back only through OnActivityResult, which completes whichever of the
 * two callback fields matches the request code. Each callback field is set just before its
 * activity is started and cleared after the await. Logout builds its own short-lived client.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Support.V4.App;
using Jalvarex.ApiModels.Entities;
using Jalvarex.Lib.Services;
using MvvmCross;
using Valvonix.Services;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Droid.Lib.Services
{
	/// <summary>
	/// Keeps all members through linking.
	/// </summary>
	[Android.Runtime.Preserve(AllMembers = true)]
	class GoogleService : IGoogleService
	{
		/// <summary>
		/// These codes tell OnActivityResult which pending wait to complete, so they must differ
		/// from any other request code the host activity forwards here.
		/// </summary>
		const int GoogleResolutionRequestCode = 6514;
		const int GoogleSignInRequestCode = 6515;
		
		/// <summary>
		/// Null unless Login is waiting on that request code; completed with (resultCode, data).
		/// </summary>
		TaskCompletionSource<Tuple<int, Intent>> resolutionCallback;
		TaskCompletionSource<Tuple<int, Intent>> signInCallback;

		public GoogleService()
		{
		}
		
		/// <summary>
		/// The host activity has to forward its results here, or the awaits in Login never finish.
		/// TrySetResult ignores a second result for the same wait, and unknown codes are ignored.
		/// </summary>
		public void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			Vap.Trace("GoogleService OnActivityResult");
			if (requestCode == GoogleResolutionRequestCode)
			{
				resolutionCallback?.TrySetResult(Tuple.Create(resultCode, data));
			}
			else if (requestCode == GoogleSignInRequestCode)
			{
				signInCallback?.TrySetResult(Tuple.Create(resultCode, data));
			}
		}
		
		/// <summary>
		/// Any exception from the availability task becomes false; otherwise true.
		/// </summary>
		public async Task<bool> CheckServiceVersion(Activity activity)
		{
			var availability = GoogleApiAvailability.Instance;
			try
			{
				await availability.MakeGooglePlayServicesAvailableAsync(activity);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		
		/// <summary>
		/// Every failure, cancellation or exception path ends in null. With isInteractive false no
		/// UI is shown, and only a cached sign-in can succeed.
		/// </summary>
		public async Task<GoogleLoginResult> Login(Action dismissSpinner = null, bool isInteractive = true)
		{
			// Clearing the delegate means the spinner is dismissed at most once, whether from the
			// main path or from the catch block.
			void DismissSpinner()
			{
				dismissSpinner?.Invoke();
				dismissSpinner = null;
			}
			
			// The ID token is requested in both modes, but email and profile only in interactive
			// mode.
			var gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
				.RequestIdToken("YOUR_GOOGLE_WEB_CLIENT_ID.apps.googleusercontent.com")
				;
			if (isInteractive)
			{
				gso.RequestEmail().RequestProfile();
			}

			var googleSignInOptions = gso.Build();
			
			var apiClientBuilder = new GoogleApiClient.Builder(Android.App.Application.Context)
					.AddApi(Auth.GOOGLE_SIGN_IN_API, googleSignInOptions)
				;
			// This cast runs before the try block, so if the top activity is not a
			// FragmentActivity the exception reaches the caller.
			var activity = isInteractive ? (FragmentActivity)Mvx.Resolve<MvvmCross.Platforms.Android.IMvxAndroidCurrentTopActivity>().Activity : null;
			var tcsConnect = new TaskCompletionSource<bool>();
			if (isInteractive)
			{
				// Auto-manage ties the connection to the activity. A failed connection that has a
				// resolution starts the resolution activity and waits for its result through
				// OnActivityResult.
				apiClientBuilder.EnableAutoManage(activity, async (connectionResult) =>
				{
					if (!connectionResult.IsSuccess && connectionResult.HasResolution)
					{
						resolutionCallback = new TaskCompletionSource<Tuple<int, Intent>>();
						connectionResult.StartResolutionForResult(activity, GoogleResolutionRequestCode);
						await resolutionCallback.Task;
						resolutionCallback = null;
					}
				});
			}
			else
			{
				// Whichever callback fires first decides tcsConnect; TrySetResult ignores the
				// later one.
				apiClientBuilder.AddOnConnectionFailedListener(result => { tcsConnect.TrySetResult(false); });
				apiClientBuilder.AddConnectionCallbacks(connected => { tcsConnect.TrySetResult(true); });
			}

			var apiClient = apiClientBuilder.Build();
			try
			{
				if (!isInteractive)
				{
					// Connect returns at once, and the awaited task carries the outcome. On
					// failure, finally still disconnects and disposes the client.
					apiClient.Connect();
					if (!await tcsConnect.Task)
						return null;
				}

				// Tries the cached account without showing UI.
				var pendingResult = Auth.GoogleSignInApi.SilentSignIn(apiClient);

				// The spinner is dismissed before any sign-in UI can appear.
				DismissSpinner();

				// A result that is already done is read synchronously with Get; otherwise it is
				// awaited, and the ?? below keeps the awaited value.
				GoogleSignInResult result = null;
				if (!pendingResult.IsDone)
					result = await pendingResult.AsAsync<GoogleSignInResult>();

				if (pendingResult.IsDone)
				{
					result = result ?? (GoogleSignInResult)pendingResult.Get();
					if (result.IsSuccess)
					{
						Vap.Trace("Google silent signin succeeded");
						return MapGoogleUserToUserInfo(result.SignInAccount);
					}
					
					// The resolution result is only logged, and interactive flow then goes on to
					// the explicit sign-in either way.
					if (result.Status.HasResolution && isInteractive)
					{
						resolutionCallback = new TaskCompletionSource<Tuple<int, Intent>>();
						result.Status.StartResolutionForResult(activity, GoogleResolutionRequestCode);
						var resolutionResult = await resolutionCallback.Task;
						resolutionCallback = null;
						Vap.Trace($"TODO: use {resolutionResult} to determine if we should continue.");
					}
				}

				if (!isInteractive)
					return null;
				
				// Set before StartActivityForResult so OnActivityResult finds it when the result
				// arrives.
				signInCallback = new TaskCompletionSource<Tuple<int, Intent>>();
				var signInIntent = Auth.GoogleSignInApi.GetSignInIntent(apiClient);
				activity.StartActivityForResult(signInIntent, GoogleSignInRequestCode);
				Vap.Trace("GoogleService waiting for OnActivityResult");
				var resultCodeWithData = await signInCallback.Task;
				signInCallback = null;
				// Only the data intent (Item2) is parsed; the result code is not checked.
				result = Auth.GoogleSignInApi.GetSignInResultFromIntent(resultCodeWithData.Item2);
				Vap.Trace($"GoogleService OnActivityResult success:{result.IsSuccess} hasResolution:{result.Status.HasResolution}");
				if (result.IsSuccess)
				{
					return MapGoogleUserToUserInfo(result.SignInAccount);
				}

				// After this resolution finishes, Login returns null whatever its result code.
				if (result.Status.HasResolution)
				{
					resolutionCallback = new TaskCompletionSource<Tuple<int, Intent>>();
					result.Status.StartResolutionForResult(activity, GoogleResolutionRequestCode);
					var resolutionResult = await resolutionCallback.Task;
					resolutionCallback = null;
					var resultCode = resolutionResult.Item1;
					Vap.Trace($"GoogleService OnActivityResult resolutionResult:{resultCode}. Don't know what to do so cancelling.");
					return null;
				}

				// Logs the failed status, then falls through to the final return null.
				Vap.Trace($"code:{result.Status.StatusCode} message:{result.Status.StatusMessage} cancelled:{result.Status.IsCanceled} interrupted:{result.Status.IsInterrupted}");
			}
			catch (Exception ex)
			{
				DismissSpinner();
				Vap.Trace(ex.ToLongString());
			}
			finally
			{
				// Only interactive mode enabled auto-manage; both modes always disconnect and
				// dispose the client.
				if (isInteractive)
					apiClient.StopAutoManage(activity);
				apiClient.Disconnect();
				apiClient.Dispose();
			}

			return null;
		}

		/// <summary>
		/// Returns null for a null account; Photo is null when the account has no photo URL.
		/// </summary>
		GoogleLoginResult MapGoogleUserToUserInfo(GoogleSignInAccount gUser)
		{
			if (gUser == null)
				return null;

			return new GoogleLoginResult()
			{
				IdToken = gUser.IdToken,
				Photo = gUser.PhotoUrl?.ToString(),
				User = new UserInfo()
				{
					Email = gUser.Email,
					FirstName = gUser.GivenName,
					LastName = gUser.FamilyName
				}
			};
		}

		/// <summary>
		/// Signs out on a fresh client only if it connects; a failed connection ends silently
		/// without signing out. The client is disposed either way.
		/// </summary>
		public async Task Logout()
		{
			var gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
				.Build();

			var tcsConnect = new TaskCompletionSource<bool>();
			var apiClient = new GoogleApiClient.Builder(Android.App.Application.Context)
				.AddApi(Auth.GOOGLE_SIGN_IN_API, gso)
				.AddOnConnectionFailedListener(result => { tcsConnect.TrySetResult(false); })
				.AddConnectionCallbacks(connected => { tcsConnect.TrySetResult(true); })
				.Build()
				;
			
			try
			{
				apiClient.Connect();
				if (await tcsConnect.Task)
					await Auth.GoogleSignInApi.SignOut(apiClient).AsAsync<IResult>();
			}
			finally
			{
				apiClient.Disconnect();
				apiClient.Dispose();
			}
		}
	}
}
