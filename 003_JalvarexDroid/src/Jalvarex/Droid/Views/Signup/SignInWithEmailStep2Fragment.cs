/*
 * Shows SignInWithEmailStep2ViewModel with the signin_with_email_step2_view layout in
 * content_frame of the SignInViewModel activity, added to the back stack.
 */
using Jalvarex.ViewModels.Signup;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Signup
{
    [MvxFragmentPresentation(typeof(SignInViewModel), Resource.Id.content_frame, true)]
    public class SignInWithEmailStep2Fragment : BaseFragment<SignInWithEmailStep2ViewModel>
    {
        protected override int LayoutId => Resource.Layout.signin_with_email_step2_view;
    }
}
