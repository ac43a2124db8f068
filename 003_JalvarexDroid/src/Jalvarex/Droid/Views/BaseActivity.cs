using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.ViewModels;
using Valvonix.Toolbox.Mvvmcross.Tools;

namespace Jalvarex.Droid.Views
{
    public abstract class BaseActivity<TViewModel> : MvxAppCompatActivity<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
        /// <summary>Back with no fragment to pop leaves the activity: the view model's BackCommand runs first.</summary>
        public override void OnBackPressed()
        {
            if (SupportFragmentManager.BackStackEntryCount == 0)
                (ViewModel as IBackViewModel)?.BackCommand.Execute(null);
            base.OnBackPressed();
        }
    }
}
