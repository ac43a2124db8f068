/*
 * Shows SignInSelectMethodViewModel with the signin_select_method_view layout in content_frame of
 * the SignInViewModel activity, added to the back stack.
 */
using Jalvarex.ViewModels.Signup;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Signup
{
    [MvxFragmentPresentation(typeof(SignInViewModel), Resource.Id.content_frame, true)]
    public class SignInSelectMethodFragment : BaseFragment<SignInSelectMethodViewModel>
    {
        protected override int LayoutId => Resource.Layout.signin_select_method_view;
    }
}
