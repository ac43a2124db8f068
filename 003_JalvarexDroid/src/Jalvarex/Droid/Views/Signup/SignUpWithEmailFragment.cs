/*
 * Shows SignUpWithEmailViewModel with the signup_with_email_view layout in content_frame of the
 * SignInViewModel activity, on the back stack, and answers OnBack with the view model's CanBack.
 */
using Jalvarex.ViewModels.Signup;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Signup
{
    [MvxFragmentPresentation(typeof(SignInViewModel), Resource.Id.content_frame, true)]
    public class SignUpWithEmailFragment : BaseFragment<SignUpWithEmailViewModel>
    {
        protected override int LayoutId => Resource.Layout.signup_with_email_view;

        public override bool OnBack() => ViewModel.CanBack;
    }
}
