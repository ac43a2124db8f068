/*
 * Settings list presented in HomeActivity's content_frame with a back-stack entry, reusing the
 * home_settings_view layout with Settings2ViewModel. It uses the same CompatLib transitions as the
 * other content_frame screens and sets Menu_Settings2 as the toolbar title on resume.
 */
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Jalvarex.Droid.Lib;
using Jalvarex.Lib.Resources;
using Jalvarex.ViewModels.Home;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;


namespace Jalvarex.Droid.Views.Home
{
	[MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.content_frame, true)]
	[global::Android.Runtime.Register ("jalvarex.droid.views.home.Settings2Fragment")]
	public class Settings2Fragment : BaseFragment<Settings2ViewModel>
    {
        protected override int LayoutId => Resource.Layout.home_settings_view;

        public override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ReturnTransition = EnterTransition = CompatLib.CreateSlideTransition(global::Android.Views.GravityFlags.End);
            ReenterTransition = ExitTransition = CompatLib.CreateSlideTransition(global::Android.Views.GravityFlags.Start);
        }

        public override void OnResume()
        {
            base.OnResume();

            (ParentActivity as HomeActivity).ToolbarTitle = Texts.Menu_Settings2;
        }

        /// <summary>
        /// The base class inflates LayoutId; the recycler view then gets a vertical divider between
        /// items and stops sending nested scroll events to an enclosing scrolling parent.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            var recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.mvxRecyclerView);
            recyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            ViewCompat.SetNestedScrollingEnabled(recyclerView, false);

            return view;
        }
    }
}
