/*
 * Hosts the contact picker screen as a fragment in the home view model's back-stack container. The
 * screen slides in and out from the bottom, and the fragment tells the list which row template
 * each item uses. It also runs the view model's back command when back is pressed.
 */
using Android.OS;
using Android.Transitions;
using Android.Views;
using Jalvarex.ViewModels.Home;
using Jalvarex.Droid.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Lib.Services
{
    [MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.oneBackStackFragment, true)]
    [Android.Runtime.Register("jalvarex.droid.lib.services.ContactPropertyPickerFragment")]
    public class ContactPropertyPickerFragment : BaseFragment<ContactPropertyPickerViewModel>
    {
        protected override int LayoutId => Resource.Layout.contactPropertyPickerFragment;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The same slide-from-bottom transition object serves for both entering and leaving.
            ExitTransition = EnterTransition = CompatLib.CreateSlideTransition(GravityFlags.Bottom);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var lv = View.FindViewById<global::MvxUi.MvxListView2>(Resource.Id.listView);
            // Template 0 is for a contact's header row (ContactPickerItem); every phone or email
            // row gets template 1.
            lv.Adapter.ItemTemplateSelector = (position) => ViewModel.Items[position] is ContactPickerItem ? 0 : 1;
        }

        public override bool OnBack()
        {
            ViewModel.WillBackCommand.Execute(null);
            return false;
        }
    }
}
