using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.ViewModels;

namespace Jalvarex.Droid.Views
{
    /// <summary>A fragment showing its layout (LayoutId) bound to its view model; back pops it unless OnBack returns false.</summary>
    public abstract class BaseFragment<TViewModel> : MvxFragment<TViewModel>, IBackFragment
        where TViewModel : class, IMvxViewModel
    {
        /// <summary>
        /// Layout resource that OnCreateView inflates and binds to the view model.
        /// </summary>
        protected abstract int LayoutId { get; }

        public FragmentActivity ParentActivity => Activity;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated with no parent; the fragment manager attaches the view to its container.
            return this.BindingInflate(LayoutId, null);
        }

        public virtual bool OnBack() => true;
    }
}
