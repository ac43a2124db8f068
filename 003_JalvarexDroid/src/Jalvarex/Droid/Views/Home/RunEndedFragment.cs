/*
 * End-of-run screen presented into HomeActivity's content_screen with a back-stack entry; after it
 * is popped, HomeActivity expands the app bar again.
 */
using Jalvarex.Droid.Lib;
using Jalvarex.ViewModels.Home;
using MvvmCross.Platforms.Android.Presenters.Attributes;


namespace Jalvarex.Droid.Views.Home
{
	[MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.content_screen, true)]
	[global::Android.Runtime.Register ("jalvarex.droid.views.home.RunEndedFragment")]
	public class RunEndedFragment : BaseFragment<RunEndedViewModel>
	{
        protected override int LayoutId => Resource.Layout.home_run_ended_view;


        public override void OnCreate (global::Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

            // Enter and exit share one Bottom-gravity transition.
            ExitTransition = EnterTransition = CompatLib.CreateSlideTransition(global::Android.Views.GravityFlags.Bottom);
        }
	}
	}
