/*
 * Shows the subscription-management screen in HomeActivity's content_frame with a back-stack entry
 * and CompatLib transitions, and sets its own toolbar title on each resume. With no OnBack
 * override here, its back handling comes from BaseFragment.
 */
using Jalvarex.Droid.Lib;
using Jalvarex.Lib.Resources;
using Jalvarex.ViewModels.Home;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Home
{
	[MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.content_frame, addToBackStack: true)]
	[global::Android.Runtime.Register ("jalvarex.droid.views.home.ManageSubscriptionFragment")]
	public class ManageSubscriptionFragment : BaseFragment<ManageSubscriptionViewModel>
	{
        protected override int LayoutId => Resource.Layout.home_manage_subscription_view;


        public override void OnCreate (global::Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

            // End-gravity transition for enter and return, Start-gravity for exit and reenter, as
            // on the other content_frame screens.
            ReturnTransition = EnterTransition = CompatLib.CreateSlideTransition(global::Android.Views.GravityFlags.End);
            ReenterTransition = ExitTransition = CompatLib.CreateSlideTransition(global::Android.Views.GravityFlags.Start);
        }

        public override void OnResume()
        {
            base.OnResume();

            ((HomeActivity)ParentActivity).ToolbarTitle = Texts.ManageSubscription_Title;
        }
    }
}
