using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.ViewModels;

namespace Jalvarex.Droid.Views
{
    public abstract class BaseActivity<TViewModel> : MvxAppCompatActivity<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
    }
}
