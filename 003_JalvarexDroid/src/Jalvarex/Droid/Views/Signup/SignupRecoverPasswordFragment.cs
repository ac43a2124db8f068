/*
 * Shows SignupRecoverPasswordViewModel with the signup_recover_password_view layout in
 * content_frame of the SignInViewModel activity, added to the back stack.
 */
using Jalvarex.ViewModels.Signup;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Signup
{
    [MvxFragmentPresentation(typeof(SignInViewModel), Resource.Id.content_frame, true)]
    public class SignupRecoverPasswordFragment : BaseFragment<SignupRecoverPasswordViewModel>
    {
        protected override int LayoutId => Resource.Layout.signup_recover_password_view;
    }
}
