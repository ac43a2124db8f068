// Stand-in for MvvmCross 6.1's Android presenter (MvvmCross.Platforms.Android.Presenters(.Attributes), MvxAppCompatViewPresenter), written from this repository's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Exceptions;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Presenters
{
    /// <summary>
    /// In this stub the interface declares only Show and ChangePresentation, while MvvmCross's
    /// IMvxAndroidViewPresenter extends IMvxViewPresenter, which also declares Close and
    /// AddPresentationHintHandler.
    /// </summary>
    public interface IMvxAndroidViewPresenter
    {
        void Show(MvxViewModelRequest request);
        void ChangePresentation(MvxPresentationHint hint);
    }
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    /// <summary>The view is an activity of its own (the default for activities).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxActivityPresentationAttribute : Attribute
    {
        public Type ViewType { get; set; }
    }

    /// <summary>The fragment is shown in the view FragmentContentId of the activity of the view model ActivityHostViewModelType.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType = null, int fragmentContentId = global::Android.Resource.Id.Content, bool addToBackStack = false)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
        }

        public Type ActivityHostViewModelType { get; }
        public int FragmentContentId { get; }
        public bool AddToBackStack { get; }
        public Type ViewType { get; set; }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    /// <summary>
    /// Shows each view model in its view (IMvxAndroidViewsContainer). An activity is started through the host, the request
    /// going along in the Intent. A fragment takes the place of what its container (FragmentContentId) holds in the current
    /// activity if that activity hosts the attribute's view model (of the fragment's attributes, the one matching the current
    /// activity, else the first); otherwise the host activity is started first and the fragment shown once it resumes.
    /// With AddToBackStack the transaction goes on the back stack, named as the fragment's tag.
    /// Close(view model) pops the back stack down to its fragment (or removes the fragment) or finishes its activity.
    /// ChangePresentation closes for an MvxClosePresentationHint, else runs the handler added for the hint's type.
    /// </summary>
    public class MvxAppCompatViewPresenter : IMvxAndroidViewPresenter
    {
        private readonly Dictionary<Type, Func<MvxPresentationHint, bool>> hintHandlers = new Dictionary<Type, Func<MvxPresentationHint, bool>>();
        private readonly List<(MvxFragmentPresentationAttribute Attribute, MvxViewModelRequest Request)> waitingForHost = new List<(MvxFragmentPresentationAttribute, MvxViewModelRequest)>();
        private int fragmentCount;

        /// <summary>The views are found by the views container, whatever the assemblies given.</summary>
        public MvxAppCompatViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            ActivityLifetimeListener = Mvx.Resolve<IMvxAndroidActivityLifetimeListener>();
            ActivityLifetimeListener.ActivityChanged += OnActivityChanged;
        }

        protected IMvxAndroidActivityLifetimeListener ActivityLifetimeListener { get; }

        protected virtual Activity CurrentActivity => Mvx.TryResolve<IMvxAndroidCurrentTopActivity>(out var top) ? top.Activity : null;

        public void AddPresentationHintHandler<THint>(Func<THint, bool> action) where THint : MvxPresentationHint
        {
            hintHandlers[typeof(THint)] = hint => action((THint)hint);
        }

        public virtual void Show(MvxViewModelRequest request)
        {
            var view = Mvx.Resolve<IMvxAndroidViewsContainer>().GetViewType(request.ViewModelType);
            if (typeof(Activity).IsAssignableFrom(view))
            {
                var activityAttribute = view.GetCustomAttribute<MvxActivityPresentationAttribute>() ?? new MvxActivityPresentationAttribute();
                activityAttribute.ViewType = view;
                ShowActivity(view, activityAttribute, request);
                return;
            }
            var attribute = FragmentAttribute(view, CurrentActivity) ?? throw new MvxException($"{view.Name} has no MvxFragmentPresentation attribute");
            attribute.ViewType = view;
            ShowFragment(view, attribute, request);
        }

        public virtual void ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxClosePresentationHint closeHint)
            {
                Close(closeHint.ViewModelToClose);
                return;
            }
            for (var type = hint.GetType(); type != null; type = type.BaseType)
            {
                if (hintHandlers.TryGetValue(type, out var handler))
                {
                    handler(hint);
                    return;
                }
            }
            if (Mvx.TryResolve<IMvxLog>(out var log))
                log.Warn($"No presentation hint handler for {hint.GetType().Name}");
        }

        /// <summary>
        /// This stub finishes the last matching MvxAppCompatActivity in the host's list, wherever
        /// it sits; MvvmCross closes an activity only when it is the top activity showing that view
        /// model, and otherwise logs a warning and ignores the close.
        /// </summary>
        public virtual void Close(IMvxViewModel viewModel)
        {
            var fragment = FindFragment(viewModel);
            if (fragment != null)
                CloseFragment(viewModel, FragmentAttribute(fragment.GetType(), fragment.Activity));
            else
                AndroidHost.Current.Activities.OfType<MvxAppCompatActivity>().LastOrDefault(a => a.ViewModel == viewModel)?.Finish();
        }

        protected virtual void ShowActivity(Type view, MvxActivityPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var key = Guid.NewGuid().ToString("N");
            MvxAppCompatActivity.Requests[key] = request;
            var context = CurrentActivity ?? Application.Context;
            context.StartActivity(new Intent(context, view).PutExtra(MvxAppCompatActivity.RequestExtra, key));
        }

        protected virtual void ShowFragment(Type view, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            if (CurrentActivity is FragmentActivity activity && Hosts(activity, attribute))
            {
                PerformShowFragmentTransaction(activity.SupportFragmentManager, attribute, request);
                return;
            }
            lock (waitingForHost)
                waitingForHost.Add((attribute, request));
            var host = Mvx.Resolve<IMvxAndroidViewsContainer>().GetViewType(attribute.ActivityHostViewModelType);
            ShowActivity(host, new MvxActivityPresentationAttribute { ViewType = host }, new MvxViewModelRequest(attribute.ActivityHostViewModelType, null, null));
        }

        protected virtual void PerformShowFragmentTransaction(FragmentManager fragmentManager, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var fragment = (MvxFragment)Activator.CreateInstance(attribute.ViewType);
            fragment.ViewModel = request.ViewModelInstance ?? MvxAppCompatActivity.LoadViewModel(request.ViewModelType);
            var tag = $"{attribute.ViewType.FullName}#{Interlocked.Increment(ref fragmentCount)}";
            var transaction = fragmentManager.BeginTransaction().Replace(attribute.FragmentContentId, fragment, tag);
            if (attribute.AddToBackStack)
                transaction.AddToBackStack(tag);
            transaction.Commit();
        }

        protected virtual bool CloseFragment(IMvxViewModel viewModel, MvxFragmentPresentationAttribute attribute)
        {
            var fragment = FindFragment(viewModel);
            if (fragment == null)
                return false;
            var manager = fragment.FragmentManager;
            if (Enumerable.Range(0, manager.BackStackEntryCount).Any(i => manager.GetBackStackEntryAt(i).Name == fragment.Tag))
                manager.PopBackStackImmediate(fragment.Tag, FragmentManager.PopBackStackInclusive);
            else
                manager.BeginTransaction().Remove(fragment).CommitNow();
            return true;
        }

        private static bool Hosts(Activity activity, MvxFragmentPresentationAttribute attribute) =>
            activity is FragmentActivity && !activity.IsFinishing
                                         && (attribute.ActivityHostViewModelType == null || attribute.ActivityHostViewModelType.IsInstanceOfType((activity as MvxAppCompatActivity)?.ViewModel));

        private static MvxFragmentPresentationAttribute FragmentAttribute(Type view, Activity activity)
        {
            var attributes = view.GetCustomAttributes<MvxFragmentPresentationAttribute>().ToList();
            return attributes.FirstOrDefault(a => Hosts(activity, a)) ?? attributes.FirstOrDefault();
        }

        private static MvxFragment FindFragment(IMvxViewModel viewModel)
        {
            var managers = AndroidHost.Current.Activities.OfType<FragmentActivity>().Reverse().Select(a => a.SupportFragmentManager).ToList();
            managers.ForEach(m => m.ExecutePendingTransactions());
            return managers.SelectMany(m => m.Fragments).OfType<MvxFragment>().FirstOrDefault(f => f.ViewModel == viewModel);
        }

        // A fragment waiting for its host activity is shown after the activity's resume.
        private void OnActivityChanged(object sender, MvxActivityEventArgs args)
        {
            if (args.ActivityState != MvxActivityState.OnResume || !(args.Activity is FragmentActivity activity))
                return;
            List<(MvxFragmentPresentationAttribute Attribute, MvxViewModelRequest Request)> ready;
            lock (waitingForHost)
            {
                ready = waitingForHost.Where(w => Hosts(activity, w.Attribute)).ToList();
                waitingForHost.RemoveAll(ready.Contains);
            }
            foreach (var (attribute, request) in ready)
                Looper.MainLooper.Post(() => PerformShowFragmentTransaction(activity.SupportFragmentManager, attribute, request));
        }
    }
}
