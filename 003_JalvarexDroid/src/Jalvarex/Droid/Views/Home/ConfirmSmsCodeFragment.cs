/*
 * Shows the SMS code confirmation screen full-size in the home activity, sliding along the top
 * edge. Once the view exists it focuses the first enabled input, and OnBack returns false without
 * running any view-model command.
 */
using Android.OS;
using Android.Views;
using Jalvarex.Droid.Lib;
using Jalvarex.Droid.Views.Common;
using Jalvarex.ViewModels.Home;
using Jalvarex.ViewModels.Signup;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Home
{
    [MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.fContentHomeFull, true)]
    public class ConfirmSmsCodeFragment : BaseFragment<ConfirmSmsCodeViewModel>
    {
        #region Overrides of MvxFragment
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Entering and exiting both use the top-edge slide. No return or reenter transition is
            // set here.
            ExitTransition = EnterTransition = CompatLib.CreateSlideTransition(GravityFlags.Top);
        }
        #endregion

        #region Overrides of MvxFragment
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            ((ViewGroup)View).FocusFirstEnabled();
        }
        #endregion

        #region Overrides of BaseFragment
        public override bool OnBack() => false;
        #endregion

        #region Overrides of Fragment

        protected override int LayoutId => Resource.Layout.Fragment_ConfirmSmsCode;

        #endregion

    }
}
