/*
 * Shows the ad screen full-size in the home activity. It switches the activity window to
 * fullscreen while the fragment is resumed, and runs the view model's WillBackCommand when back is
 * handled.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Jalvarex.Droid.Lib;
using Jalvarex.ViewModels.Home;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Valvonix.Lib;

namespace Jalvarex.Droid.Views.Home
{
    [MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.fContentHomeFull, true)]
    public class AdFragment : BaseFragment<AdViewModel>
    {
        #region Overrides of MvxFragment

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The bottom-edge slide is shared by entering and leaving.
            EnterTransition = ExitTransition = CompatLib.CreateSlideTransition(GravityFlags.Bottom);

        }

        #endregion
        #region Overrides of BaseFragment

        public override bool OnBack()
        {
            ViewModel.WillBackCommand.Execute(null);
            return false;
        }
        #endregion

        #region Overrides of BaseFragment
        public override void OnResume()
        {
            // The flag belongs to the whole activity window, not to this fragment. It is set on
            // every resume and cleared in OnPause, or later screens in the home activity would
            // stay fullscreen.
            Activity.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            base.OnResume();
        }
        public override void OnPause()
        {
            Activity.Window.ClearFlags(WindowManagerFlags.Fullscreen);
            base.OnPause();
        }
        #endregion

        #region Overrides of BaseFragment

        protected override int LayoutId => Resource.Layout.Fragment_Ad;
        #endregion
    }
}
