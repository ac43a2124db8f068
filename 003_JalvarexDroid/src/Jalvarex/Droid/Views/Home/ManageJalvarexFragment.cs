/*
 * Shows the manage screen in HomeActivity's content_frame with a back-stack entry and CompatLib
 * transitions, sets its toolbar title on resume, and hands back presses to its view model.
 */
using Jalvarex.Droid.Lib;
using Jalvarex.Lib.Resources;
using Jalvarex.ViewModels.Home;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Home
{
	[MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.content_frame, addToBackStack: true)]
	[global::Android.Runtime.Register ("jalvarex.droid.views.home.ManageJalvarexFragment")]
	public class ManageJalvarexFragment : BaseFragment<ManageJalvarexViewModel>
	{
        protected override int LayoutId => Resource.Layout.home_manage_jalvarex_view;


		public override void OnCreate (global::Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

            // Enter and return share the End-gravity transition, exit and reenter the
            // Start-gravity one.
            ReturnTransition = EnterTransition = CompatLib.CreateSlideTransition(global::Android.Views.GravityFlags.End);
            ReenterTransition = ExitTransition = CompatLib.CreateSlideTransition(global::Android.Views.GravityFlags.Start);
        }

        /// <summary>
        /// The title is set on every resume, not once, so it returns when a screen pushed on top is
        /// popped.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            ((HomeActivity)ParentActivity).ToolbarTitle = Texts.ManageJalvarex_Title;
        }


        /// <summary>
        /// Returning false tells HomeActivity.OnBackPressed not to pop; WillBackCommand decides
        /// what happens.
        /// </summary>
        public override bool OnBack()
        {
            ViewModel.WillBackCommand.Execute();
            return false;
        }
    }
}
