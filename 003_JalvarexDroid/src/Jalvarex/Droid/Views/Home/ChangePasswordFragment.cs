/*
 * Shows the change-password form in the home activity's regular content area. It sets the toolbar
 * title on resume, focuses the first enabled field once the view exists, and adds a Save action
 * whose click runs SaveCommand.
 */
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Jalvarex.Droid.Lib;
using Jalvarex.ViewModels.Home;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Binding.BindingContext;
using Jalvarex.Droid.Views.Common;
using Jalvarex.Lib.Resources;

namespace Jalvarex.Droid.Views.Home
{
    [MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.fContentHome, true)]
    public class ChangePasswordFragment : BaseFragment<ChangePasswordViewModel>
    {
        #region Overrides of MvxFragment

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Enters from and returns toward the end edge, and uses the start edge when another
            // screen covers it or uncovers it.
            ReturnTransition = EnterTransition = CompatLib.CreateSlideTransition(GravityFlags.End);
            ReenterTransition = ExitTransition = CompatLib.CreateSlideTransition(GravityFlags.Start);

            // Without this flag Android does not call OnCreateOptionsMenu, so the Save action
            // would never appear.
            HasOptionsMenu = true;
        }

        /// <summary>
        /// The title is set after base.OnResume on each resume. The cast assumes the host is a
        /// HomeActivity; any other host throws InvalidCastException.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            ((HomeActivity)ParentActivity).ToolbarTitle = Texts.ChangePassword_Title;

        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            ((ViewGroup)View).FocusFirstEnabled();

        }
        #endregion

        #region Overrides of Fragment

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // IfRoom puts Save in the toolbar only when there is space and otherwise in the
            // overflow menu.
            var mnuSave = menu.Add(0, 0, 1, Resource.String.Save).SetShowAsActionFlags(ShowAsAction.IfRoom);
            this.CreateBindingSet<ChangePasswordFragment, ChangePasswordViewModel>()
                .Bind(mnuSave).For("Click").To(vm => vm.SaveCommand)
                .Apply();
        }
        #endregion

        #region Overrides of Fragment

        protected override int LayoutId => Resource.Layout.Fragment_ChangePassword;

        #endregion
    }
}
