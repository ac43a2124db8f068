/*
 * Shows the EcallInfo screen in the home activity's regular content area and sets the toolbar
 * title on resume. It turns off nested scrolling on the nsv view, makes tvLanguage act as a
 * selector for ChooseLanguageCommand, and runs WillBackCommand on back before returning false.
 */
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Jalvarex.Droid.Lib;
using Jalvarex.Lib.Resources;
using Jalvarex.ViewModels.Home;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Home
{
    [MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.fContentHome, true)]
    public class EcallInfoFragment : BaseFragment<EcallInfoViewModel>
    {
        #region Overrides of MvxFragment

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Enters from and returns toward the end edge, and uses the start edge when another
            // screen covers it or uncovers it.
            ReturnTransition = EnterTransition = CompatLib.CreateSlideTransition(GravityFlags.End);
            ReenterTransition = ExitTransition = CompatLib.CreateSlideTransition(GravityFlags.Start);
        }

        /// <summary>
        /// The cast assumes the host is a HomeActivity; any other host throws InvalidCastException.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            ((HomeActivity)ParentActivity).ToolbarTitle = Texts.EcallInfo_Title;

        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            ViewCompat.SetNestedScrollingEnabled(view.FindViewById(Resource.Id.nsv),false);

            // Wired after base.OnViewCreated, once the inflated view holding tvLanguage is
            // available.
            this.SetupTextViewAsSelector(Resource.Id.tvLanguage, ViewModel.ChooseLanguageCommand);
        }
        #endregion

        #region Overrides of BaseFragment
        public override bool OnBack()
        {
            ViewModel.WillBackCommand.Execute(null);
            return false;
        }
        #endregion

        #region Overrides of Fragment

        protected override int LayoutId => Resource.Layout.Fragment_EcallInfos;

        #endregion
    }
}
