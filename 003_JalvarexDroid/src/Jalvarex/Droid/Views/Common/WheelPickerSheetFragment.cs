/*
 * Shows the wheel picker sheet in content_frame of the Home or SignIn screens, added to the back
 * stack, with a bottom-edge slide both when entering and when leaving.
 */
using Android.OS;
using Android.Runtime;
using Jalvarex.Droid.Lib;
using Jalvarex.ViewModels.Common;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Common
{
	[MvxFragmentPresentation(typeof(Jalvarex.ViewModels.Home.HomeViewModel), Resource.Id.content_frame, true)]
	[MvxFragmentPresentation(typeof(Jalvarex.ViewModels.Signup.SignInViewModel), Resource.Id.content_frame, true)]
	[Register("jalvarex.droid.views.common.WheelPickerSheetFragment")]
	public class WheelPickerSheetFragment : BaseFragment<WheelPickerSheetViewModel>
    {
        protected override int LayoutId => Resource.Layout.fragment_wheelpicker;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            EnterTransition = ExitTransition = CompatLib.CreateSlideTransition(Android.Views.GravityFlags.Bottom);
        }

        /// <summary>
        /// Every back press runs the view model's WillBackCommand, and the result is always false.
        /// </summary>
        public override bool OnBack()
        {
            ViewModel.WillBackCommand.Execute();
            return false;
        }
    }
}
