/*
 * Personal-information form shown in HomeActivity's content_frame with a back-stack entry. It sets
 * its toolbar title on resume, turns six inputs into selectors bound to view-model commands, and
 * gives back presses to the view model.
 */
using Jalvarex.Droid.Lib;
using Jalvarex.Lib.Resources;
using Jalvarex.ViewModels.Home;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Home
{
	[MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.content_frame, addToBackStack: true)]
	[global::Android.Runtime.Register ("jalvarex.droid.views.home.MyInfoFragment")]
	public class MyInfoFragment : BaseFragment<MyInfoViewModel>
	{
        protected override int LayoutId => Resource.Layout.home_my_info_view;


        public override void OnCreate (global::Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

            // End-gravity transition for enter and return, Start-gravity for exit and reenter.
            ReturnTransition = EnterTransition = CompatLib.CreateSlideTransition(global::Android.Views.GravityFlags.End);
            ReenterTransition = ExitTransition = CompatLib.CreateSlideTransition(global::Android.Views.GravityFlags.Start);
        }


        public override void OnResume()
        {
            base.OnResume();

            ((HomeActivity)ParentActivity).ToolbarTitle = Texts.MyInfo_Title;
        }

        /// <summary>
        /// Runs after the base has built the view, so all six inputs can be found. Each
        /// SetupTextViewAsSelector call ties one input id to the view-model command that supplies
        /// its value.
        /// </summary>
        public override void OnViewCreated(global::Android.Views.View view, global::Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            this.SetupTextViewAsSelector(Resource.Id.myInfo_inputPhoneRegion, ViewModel.SelectPhoneRegionCommand);
            this.SetupTextViewAsSelector(Resource.Id.myInfo_inputVehiculeType, ViewModel.SelectVehiculeTypeCommand);
            this.SetupTextViewAsSelector(Resource.Id.myInfo_inputBloodType, ViewModel.ChooseBloodTypeCommand);
            this.SetupTextViewAsSelector(Resource.Id.myInfo_inputCivility, ViewModel.ChooseCivilityCommand);
            this.SetupTextViewAsSelector(Resource.Id.myInfo_inputBirthDate, ViewModel.SelectBirthDateCommand);
            this.SetupTextViewAsSelector(Resource.Id.myInfo_inputCountry, ViewModel.ChooseCountryCommand);
        }

        /// <summary>
        /// Returns false so HomeActivity.OnBackPressed does not pop the screen; WillBackCommand
        /// decides whether to leave.
        /// </summary>
        public override bool OnBack()
        {
            ViewModel.WillBackCommand.Execute();
            return false;
        }
    }
}
