/*
 * Hosts the signed-out screens and routes Android callbacks. OnCreate sets the layout and listens
 * for root changes, finishing the activity when a different root view model is shown; OnDestroy
 * drops that subscription. OnResume turns a recover-password link into navigation. Activity and
 * permission results are matched by request code against two callback tables that draw codes from
 * one counter. WaitForResult turns a table entry into a task completed by the first answer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Jalvarex.Droid.Lib.Services;
using Jalvarex.Droid.Lib.Startup;
using Jalvarex.Lib.Services;
using Jalvarex.ViewModels.Signup;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;

namespace Jalvarex.Droid.Views.Signup
{
    /// <summary>
    /// The root activity while signed out: its content_frame shows the sign-in fragments; it gives the results of the activities
    /// it starts to the Facebook and Google sign-ins and to the services waiting for them, and finishes when another root is shown.
    /// The reset-password mail's link (jalvarex://recover-password?id=recovery session id) opens it on the new password screen.
    /// </summary>
    [MvxActivityPresentation]
    [Activity]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "jalvarex", DataHost = "recover-password")]
    public class SignInActivity : BaseActivity<SignInViewModel>, IActivityWithCallback
    {
        private readonly IDictionary<int, Action<Result, Intent>> onRequestResultList = new Dictionary<int, Action<Result, Intent>>();
        private readonly IDictionary<int, Action<string[], Permission[]>> onRequestPermissionsResultList = new Dictionary<int, Action<string[], Permission[]>>();
        // Shared by both tables, so a code is never handed out twice: if a result callback takes
        // 13857, the next permission request gets 13858.
        private int nextFreeRequestCode = 13857;
        private IDisposable changeRootSubscription;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.signin_view);

            // Kept in a field and disposed in OnDestroy so the handler stops calling Finish once
            // the activity is destroyed.
            changeRootSubscription = Mvx.Resolve<IMvxMessenger>().Subscribe<ChangeRootMessage>(message =>
            {
                // A message that shows SignInViewModel again leaves this activity open.
                if (message.NewRootViewModelType != typeof(SignInViewModel))
                {
                    Finish();
                }
            });
        }

        protected override void OnResume()
        {
            base.OnResume();

            // once resumed: the presenter keeps the fragments shown while the top activity is paused
            if (Intent?.Data != null)
            {
                Mvx.Resolve<IMvxNavigationService>().Navigate<SignupRecoverPasswordViewModel, string>(Intent.Data.GetQueryParameter("id"));
                // Clears the link so a later OnResume, after returning from another screen, does
                // not navigate again.
                Intent.SetData(null);
            }
        }

        protected override void OnDestroy()
        {
            changeRootSubscription?.Dispose();
            changeRootSubscription = null;

            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            var fragmentManager = SupportFragmentManager;
            var backStackCount = fragmentManager.BackStackEntryCount;
            // Finds the top fragment by the name of the last back stack entry, so this works only
            // for fragments added with a tag equal to that name. With an empty stack, fragment is
            // null.
            var fragment = backStackCount >= 1 ? fragmentManager.FindFragmentByTag(fragmentManager.GetBackStackEntryAt(backStackCount - 1).Name) : null;
            // No fragment, or a fragment that is not an IBackFragment, gets the default back; an
            // IBackFragment returning false consumes the press.
            if (!(fragment is IBackFragment backFragment) || backFragment.OnBack())
            {
                base.OnBackPressed();
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            ((FacebookService)Mvx.Resolve<IFacebookService>()).CallbackManager.OnActivityResult(requestCode, (int)resultCode, data);
            ((GoogleService)Mvx.Resolve<IGoogleService>()).OnActivityResult(requestCode, (int)resultCode, data);
            // Callbacks from AddOnRequestResult stay registered after running until
            // RemoveOnRequestResult; codes with no callback are ignored.
            if (onRequestResultList.TryGetValue(requestCode, out var action))
            {
                action(resultCode, data);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (onRequestPermissionsResultList.TryGetValue(requestCode, out var action))
            {
                action(permissions, grantResults);
            }
        }

        int IActivityWithCallback.AddOnRequestResult(Action<Result, Intent> action) => Add(onRequestResultList, action);

        void IActivityWithCallback.RemoveOnRequestResult(int requestCode) => onRequestResultList.Remove(requestCode);

        Task<Tuple<Result, Intent>> IActivityWithCallback.StartActivityForResult(Intent intent) =>
            WaitForResult(onRequestResultList, requestCode => StartActivityForResult(intent, requestCode));

        int IActivityWithPermissionsCallback.AddOnRequestPermissionsResult(Action<string[], Permission[]> action) => Add(onRequestPermissionsResultList, action);

        void IActivityWithPermissionsCallback.RemoveOnRequestPermissionsResult(int requestCode) => onRequestPermissionsResultList.Remove(requestCode);

        // Permission requests are posted to the UI thread, while activity starts run on the
        // caller's thread.
        Task<Tuple<string[], Permission[]>> IActivityWithPermissionsCallback.StartRequestPermissions(string[] permissions) =>
            WaitForResult(onRequestPermissionsResultList, requestCode => RunOnUiThread(() => RequestPermissions(permissions, requestCode)));

        private int Add<TAction>(IDictionary<int, TAction> actions, TAction action)
        {
            actions.Add(nextFreeRequestCode, action);
            return nextFreeRequestCode++;
        }

        // Starts a request under a new request code and completes with its answer.
        private Task<Tuple<T1, T2>> WaitForResult<T1, T2>(IDictionary<int, Action<T1, T2>> actions, Action<int> start)
        {
            var tcs = new TaskCompletionSource<Tuple<T1, T2>>();
            var requestCode = 0;
            // requestCode is declared first so the callback can capture it and remove its own
            // entry. Add assigns it before start can trigger any answer.
            requestCode = Add(actions, (first, second) =>
            {
                actions.Remove(requestCode);
                tcs.TrySetResult(Tuple.Create(first, second));
            });
            // Started only after the callback is registered, so an answer that arrives at once
            // still finds it.
            start(requestCode);
            return tcs.Task;
        }
    }
}
