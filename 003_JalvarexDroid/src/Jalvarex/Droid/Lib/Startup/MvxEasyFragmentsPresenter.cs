/*
 * View presenter that defers fragment show and close requests while the top activity is paused. It
 * stores them in an ordered list for ReplayMissedFragmentActions to run later. Activity lifecycle
 * events set the paused flag: a pause counts only when it comes from the last resumed activity,
 * and any resume clears the flag. It also routes side-panel open and close hints to HomeActivity.
 * When Home or SignIn is shown as an activity, it publishes a ChangeRootMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Support.V4.App;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Droid.Support.V7.AppCompat;
using Jalvarex.ViewModels.Home;
using MvvmCross;
using Jalvarex.ViewModels.Signup;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Android.Views;
using Jalvarex.Droid.Views.Home;

namespace Jalvarex.Droid.Lib.Startup
{
    public class MvxEasyFragmentsPresenter : MvxAppCompatViewPresenter
    {
        private readonly IMvxLog log;
        /// <summary>
        /// True between a pause and the next resume of the last resumed activity; it decides
        /// whether fragment actions are queued.
        /// </summary>
        private bool isTopActivityPaused;
        private Android.App.Activity lastResumedActivity;
    
        /// <summary>
        /// Only this assembly is scanned for views carrying presentation attributes.
        /// </summary>
        public MvxEasyFragmentsPresenter(IMvxLog logger)
            : base(new List<Assembly>() { typeof(MvxEasyFragmentsPresenter).Assembly })
        {
            this.log = logger;
            this.ActivityLifetimeListener.ActivityChanged += ActivityLifetimeListenerOnActivityChanged;

            // Both side-panel hints return true even when the current activity is not
            // HomeActivity. Any other hint body throws NotSupportedException.
            AddPresentationHintHandler<PresentationConstants.MyHint>(hint =>
            {
                if (hint.Body == PresentationConstants.CloseSidePanelBundle)
                {
                    if (CurrentActivity is HomeActivity homeActivity)
                        homeActivity.CloseDrawer();
                    return true;
                }
                if (hint.Body == PresentationConstants.OpenSidePanelBundle)
                {
                    if (CurrentActivity is HomeActivity homeActivity)
                        homeActivity.OpenDrawer();
                    return true;
                }
                throw new NotSupportedException($"MyHint {hint.Body.GetType().Name} not supported");
            });
        }

        public override void Show(MvxViewModelRequest request)
        {
            log.Info($"Presenter show viewmodel {request.ViewModelType.Name}");
            base.Show(request);
        }

        /// <summary>
        /// The base call runs first, so the message is published after the new Home or SignIn
        /// activity has been requested.
        /// </summary>
        protected override void ShowActivity(Type view, MvxActivityPresentationAttribute attribute, MvxViewModelRequest request)
        {
            base.ShowActivity(view, attribute, request);

            if (request.ViewModelType == typeof(HomeViewModel) || request.ViewModelType == typeof(SignInViewModel))
                Mvx.Resolve<IMvxMessenger>().Publish(new ChangeRootMessage(this, request.ViewModelType));
        }

        protected override void ShowFragment(Type view, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            base.ShowFragment(view, attribute, request);

            // HomeActivity is told which fragment attribute was shown so it can update itself;
            // other activities are not notified.
            if (CurrentActivity is HomeActivity currentActivity)
            {
                currentActivity.OnFragmentOpened(attribute);
            }
        }

        /// <summary>
        /// Pausing the last resumed activity sets the flag, while pausing any other activity clears
        /// it. For example, resuming A and then pausing A sets it true, and resuming B sets it
        /// false.
        /// </summary>
        private void ActivityLifetimeListenerOnActivityChanged(object sender, MvxActivityEventArgs args)
        {
            if (args.ActivityState == MvxActivityState.OnPause)
            {
                isTopActivityPaused = (args.Activity == lastResumedActivity);
            }
            else if (args.ActivityState == MvxActivityState.OnResume)
            {
                lastResumedActivity = args.Activity;
                isTopActivityPaused = false;
            }
        }

        protected override void PerformShowFragmentTransaction(FragmentManager fragmentManager, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            // While paused, the transaction is queued as a show action instead of being committed.
            if (isTopActivityPaused)
            {
                this.missedFragmentActions.Add(Tuple.Create<object, bool>(new ShowFragmentAction(fragmentManager, attribute, request), true));
                return;
            }

            base.PerformShowFragmentTransaction(fragmentManager, attribute, request);
        }

        protected override bool CloseFragment(IMvxViewModel viewModel, MvxFragmentPresentationAttribute attribute)
        {
            if (isTopActivityPaused)
            {
                // The && ensures the cast runs only on show entries. A queued show for the same
                // view model type is dropped instead of queuing a hide, and the method returns
                // false because nothing was closed yet.
                var matching = missedFragmentActions.FirstOrDefault(t => t.Item2 && ((ShowFragmentAction)t.Item1).Request.ViewModelType == viewModel.GetType());
                if (matching != null)
                    this.missedFragmentActions.Remove(matching);
                else
                    this.missedFragmentActions.Add(Tuple.Create<object, bool>(new HideFragmentAction(viewModel), false));
                return false;
            }
            else
                return base.CloseFragment(viewModel, attribute);
        }

        /// <summary>
        /// Item2 is true for a ShowFragmentAction and false for a HideFragmentAction. The list
        /// order is the order of the requests.
        /// </summary>
        readonly List<Tuple<object, bool>> missedFragmentActions = new List<Tuple<object, bool>>();

        private class ShowFragmentAction
        {
            public FragmentManager FragmentManager { get; }
            public MvxFragmentPresentationAttribute Attribute { get; }
            public MvxViewModelRequest Request { get; }

            public ShowFragmentAction(FragmentManager fragmentManager, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
            {
                this.FragmentManager = fragmentManager;
                this.Attribute = attribute;
                this.Request = request;
            }
        }

        private class HideFragmentAction
        {
            public IMvxViewModel ViewModel { get; }

            public HideFragmentAction(IMvxViewModel viewModel)
            {
                this.ViewModel = viewModel;
            }
        }

        /// <summary>
        /// Replays the queued actions in order. Shows call the base transaction directly, skipping
        /// the paused check, and hides go through Close. The list is then cleared, and actions stay
        /// queued until this method is called.
        /// </summary>
        public void ReplayMissedFragmentActions()
        {
            foreach (var (action, show) in this.missedFragmentActions)
            {
                if (show)
                {
                    var a = (ShowFragmentAction)action;
                    base.PerformShowFragmentTransaction(a.FragmentManager, a.Attribute, a.Request);
                }
                else
                {
                    var a = (HideFragmentAction)action;
                    this.Close(a.ViewModel);
                }
            }
            this.missedFragmentActions.Clear();
        }
    }
}
