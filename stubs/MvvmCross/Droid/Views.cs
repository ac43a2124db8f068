// Stand-in for MvvmCross 6.1's Android views (MvvmCross.Platforms.Android(.Views), MvvmCross.Droid.Support.V4/V7.AppCompat), written from this repository's callers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Exceptions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    public enum MvxActivityState
    {
        OnCreate,
        OnStart,
        OnResume,
        OnPause,
        OnStop,
        OnDestroy
    }

    public class MvxActivityEventArgs : EventArgs
    {
        public MvxActivityEventArgs(Activity activity, MvxActivityState activityState)
        {
            Activity = activity;
            ActivityState = activityState;
        }

        public Activity Activity { get; }
        public MvxActivityState ActivityState { get; }
    }

    /// <summary>The app's Application: its constructor calls RegisterSetup.</summary>
    public abstract class MvxAndroidApplication : Application
    {
        public MvxAndroidApplication()
        {
            RegisterSetup();
        }

        public MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            RegisterSetup();
        }

        protected virtual void RegisterSetup()
        {
        }
    }

    public interface IMvxAndroidViewsContainer : IMvxViewFinder
    {
        Type GetViewType(Type viewModelType);
    }

    /// <summary>
    /// Maps each view model to its view among the activities and fragments of the assemblies: the view whose typed ViewModel
    /// (MvxAppCompatActivity&lt;T&gt;, MvxFragment&lt;T&gt;) is that type, else the one named after it (Home for HomeViewModel,
    /// followed by Activity, Fragment or View).
    /// </summary>
    public class MvxAndroidViewsContainer : IMvxAndroidViewsContainer
    {
        private readonly Dictionary<Type, Type> views = new Dictionary<Type, Type>();

        public MvxAndroidViewsContainer(IEnumerable<Assembly> assemblies)
        {
            var types = assemblies.Distinct().SelectMany(a => a.GetExportedTypes()).Where(t => !t.IsAbstract && !t.ContainsGenericParameters).ToList();
            var viewModels = types.Where(t => typeof(IMvxViewModel).IsAssignableFrom(t)).ToList();
            foreach (var view in types.Where(t => typeof(MvxFragment).IsAssignableFrom(t) || typeof(MvxAppCompatActivity).IsAssignableFrom(t)))
            {
                var name = new[] { "Activity", "Fragment", "View" }.Where(view.Name.EndsWith).Select(s => view.Name.Substring(0, view.Name.Length - s.Length)).FirstOrDefault();
                var viewModel = TypedViewModel(view) ?? viewModels.FirstOrDefault(t => t.Name == name + "ViewModel");
                if (viewModel != null)
                    views.TryAdd(viewModel, view);
            }
        }

        public Type GetViewType(Type viewModelType) =>
            views.TryGetValue(viewModelType, out var view) ? view : throw new MvxException($"No view found for {viewModelType.Name}");

        private static Type TypedViewModel(Type view)
        {
            for (var type = view; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(MvxFragment<>) || type.GetGenericTypeDefinition() == typeof(MvxAppCompatActivity<>))
                                       && type.GenericTypeArguments[0] != typeof(IMvxViewModel))
                    return type.GenericTypeArguments[0];
            }
            return null;
        }
    }

    /// <summary>Follows the app's activities through their lifecycle callbacks: raises ActivityChanged and keeps the top activity (the last created or resumed, until destroyed).</summary>
    internal sealed class MvxAndroidLifetimeMonitor : Java.Lang.Object, Application.IActivityLifecycleCallbacks, IMvxAndroidActivityLifetimeListener, IMvxAndroidCurrentTopActivity
    {
        public event EventHandler<MvxActivityEventArgs> ActivityChanged;

        public Activity Activity { get; private set; }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            Activity = activity;
            Raise(activity, MvxActivityState.OnCreate);
        }

        public void OnActivityStarted(Activity activity) => Raise(activity, MvxActivityState.OnStart);

        public void OnActivityResumed(Activity activity)
        {
            Activity = activity;
            Raise(activity, MvxActivityState.OnResume);
        }

        public void OnActivityPaused(Activity activity) => Raise(activity, MvxActivityState.OnPause);

        public void OnActivityStopped(Activity activity) => Raise(activity, MvxActivityState.OnStop);

        public void OnActivityDestroyed(Activity activity)
        {
            if (Activity == activity)
                Activity = null;
            Raise(activity, MvxActivityState.OnDestroy);
        }

        private void Raise(Activity activity, MvxActivityState state) => ActivityChanged?.Invoke(this, new MvxActivityEventArgs(activity, state));
    }
}

namespace MvvmCross.Droid.Support.V4
{
    /// <summary>
    /// A fragment shown for its view model (ViewModel, the DataContext of its bindings): BindingInflate inflates a layout and
    /// binds its local:MvxBind attributes; the view model hears ViewAppearing on start, ViewAppeared on resume,
    /// ViewDisappearing on pause, ViewDisappeared on stop and ViewDestroy on destroy; the bindings go with the view.
    /// </summary>
    public class MvxFragment : Fragment, IMvxBindingContextOwner
    {
        public MvxFragment()
        {
        }

        public MvxBindingContext BindingContext { get; } = new MvxAndroidBindingContext();

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        /// <summary>The layout's view tree, bound; attached to viewGroup only with attachToRoot.</summary>
        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot = false) =>
            ((MvxAndroidBindingContext)BindingContext).BindingInflate(Activity, resourceId, viewGroup, attachToRoot);

        public override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel?.ViewDisappearing();
        }

        public override void OnStop()
        {
            base.OnStop();
            ViewModel?.ViewDisappeared();
        }

        public override void OnDestroyView()
        {
            BindingContext.ClearAllBindings();
            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel?.ViewDestroy();
        }
    }

    public class MvxFragment<TViewModel> : MvxFragment
        where TViewModel : class, IMvxViewModel
    {
        public MvxFragment()
        {
        }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    /// <summary>A pull-to-refresh container: it holds its children.</summary>
    public class MvxSwipeRefreshLayout : FrameLayout
    {
        /// <summary>
        /// Only a FrameLayout in this stub, with no refresh gesture or RefreshCommand, unlike
        /// MvvmCross, where it is a SwipeRefreshLayout.
        /// </summary>
        public MvxSwipeRefreshLayout(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    /// <summary>
    /// An activity shown for its view model: the presenter's request (through the Intent) gives it the view model, else it
    /// builds one of its type (IoCConstruct, then Initialize). SetContentView binds the layout's local:MvxBind attributes.
    /// The view model hears ViewAppearing on start, ViewAppeared on resume, ViewDisappearing on pause, ViewDisappeared on
    /// stop and ViewDestroy (finishing or not) on destroy, when the bindings are cleared.
    /// </summary>
    public class MvxAppCompatActivity : AppCompatActivity, IMvxBindingContextOwner
    {
        internal const string RequestExtra = "MvxViewModelRequest";
        internal static readonly ConcurrentDictionary<string, MvxViewModelRequest> Requests = new ConcurrentDictionary<string, MvxViewModelRequest>();

        public MvxBindingContext BindingContext { get; } = new MvxAndroidBindingContext();

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        internal virtual Type ViewModelType => null;

        /// <summary>The layout, bound, as the activity's content.</summary>
        public void SetContentView(int layoutResID)
        {
            // This clears everything under the decor view, including any app bar. MvvmCross
            // instead inflates the layout unattached and passes it to the base SetContentView.
            Window.DecorView.RemoveAllViews();
            BindingInflate(layoutResID, Window.DecorView, true);
        }

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot = false) =>
            ((MvxAndroidBindingContext)BindingContext).BindingInflate(this, resourceId, viewGroup, attachToRoot);

        internal static IMvxViewModel LoadViewModel(Type viewModelType)
        {
            if (viewModelType == null)
                return null;
            // Only Initialize runs in this stub; MvvmCross's view model loader calls Prepare
            // before Initialize.
            var viewModel = (IMvxViewModel)Mvx.IoCConstruct(viewModelType);
            viewModel.Initialize();
            return viewModel;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            if (ViewModel == null)
            {
                MvxViewModelRequest request = null;
                if (Intent?.GetStringExtra(RequestExtra) is string key)
                    Requests.TryRemove(key, out request);
                ViewModel = request?.ViewModelInstance ?? LoadViewModel(request?.ViewModelType ?? ViewModelType);
            }
            base.OnCreate(savedInstanceState);
        }

        protected override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel?.ViewDisappearing();
        }

        protected override void OnStop()
        {
            base.OnStop();
            ViewModel?.ViewDisappeared();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            BindingContext.ClearAllBindings();
            ViewModel?.ViewDestroy(IsFinishing);
        }
    }

    public class MvxAppCompatActivity<TViewModel> : MvxAppCompatActivity
        where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        internal override Type ViewModelType => typeof(TViewModel);
    }

    /// <summary>
    /// FillTargetFactories registers nothing in this stub, unlike MvvmCross, which adds target
    /// bindings for AppCompat widgets such as SearchView and Toolbar.
    /// </summary>
    public static class MvxAppCompatSetupHelper
    {
        // The support widgets need no target bindings of their own here: their properties bind by reflection.
        public static void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }
    }
}
