/*
 * Shows the accident screen full-size inside the home activity and slides it in and out along the
 * bottom edge. OnBack returns false without running any view-model command.
 */
using Android.OS;
using Android.Views;
using Jalvarex.Droid.Lib;
using Jalvarex.ViewModels.Home;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Home
{
    /// <summary>
    /// Hosted by the HomeViewModel activity in the fContentHomeFull container and added to the back
    /// stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.fContentHomeFull, true)]
    public class AccidentFragment : BaseFragment<AccidentViewModel>
    {
        #region Overrides of MvxFragment
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // One bottom-edge slide serves as both the enter and the exit transition.
            EnterTransition = ExitTransition = CompatLib.CreateSlideTransition(GravityFlags.Bottom);
        }
        #endregion

        #region Overrides of BaseFragment

        public override bool OnBack() => false;

        #endregion
        #region Overrides of BaseFragment

        protected override int LayoutId => Resource.Layout.Fragment_Accident;
        #endregion
    }
}
