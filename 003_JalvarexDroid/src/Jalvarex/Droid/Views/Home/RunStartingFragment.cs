/*
 * Run-start overlay in HomeActivity's content_screen, added to the back stack and faded in and
 * out; a tap anywhere on its view runs CloseCommand.
 */
using System;
using Android.Transitions;
using Android.Views;
using Jalvarex.Droid.Lib;
using Jalvarex.ViewModels.Home;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Home
{
	[MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.content_screen,
                             addToBackStack: true)]
	[global::Android.Runtime.Register ("jalvarex.droid.views.home.RunStartingFragment")]
	public class RunStartingFragment : BaseFragment<RunStartingViewModel>
	{
        protected override int LayoutId => Resource.Layout.home_run_starting_view;

        /// <summary>
        /// Handle returned by DetectGesture; disposing it detaches the tap detection.
        /// </summary>
        private IDisposable detector;


        public override void OnCreate (global::Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

            ExitTransition = EnterTransition = new Fade();
        }

        public override void OnViewCreated(View view, global::Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // OnViewCreated can run again when the view is rebuilt, so the old detector is
            // disposed before a new one is attached.
            detector?.Dispose();
            detector = Context.DetectGesture(view, tapAction: me => ViewModel.CloseCommand.Execute());
        }

        public override void OnDestroy()
        {
            // Nulling the field after disposal means a later OnViewCreated finds nothing left to
            // dispose.
            detector?.Dispose();
            detector = null;

            base.OnDestroy();
        }
    }
}
