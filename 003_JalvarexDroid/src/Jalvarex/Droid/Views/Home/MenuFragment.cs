/*
 * Drawer menu presented into HomeActivity's content_menu without a back-stack entry, so back
 * presses never pop it; HomeActivity presents it on its first resume.
 */
using Jalvarex.ViewModels.Home;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalvarex.Droid.Views.Home
{
	[MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.content_menu, false)]
	[global::Android.Runtime.Register ("jalvarex.droid.views.home.MenuFragment")]
    public class MenuFragment : BaseFragment<MenuViewModel>
    {
        protected override int LayoutId => Resource.Layout.home_menu_view;
    }
}
