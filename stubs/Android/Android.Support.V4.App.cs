// Stand-in for the Android Support v4 library's Android.Support.V4.App namespace: fragments, their manager and back stack, NotificationCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>A part of a screen, moved through its lifecycle by its activity's FragmentManager, with the activity.</summary>
    public class Fragment : Java.Lang.Object
    {
        internal const int Initializing = 0, Created = 1, ViewCreated = 2, Started = 3, Resumed = 4;

        public Fragment()
        {
        }

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public FragmentManager FragmentManager { get; internal set; }
        public View View { get; internal set; }
        public int Id { get; internal set; }
        public string Tag { get; internal set; }
        public bool HasOptionsMenu { get; set; }
        public bool IsAdded { get; internal set; }
        public bool IsVisible => IsAdded && View != null && View.Visibility == ViewStates.Visible && State >= Started;
        public Java.Lang.Object EnterTransition { get; set; }
        public Java.Lang.Object ExitTransition { get; set; }
        public Java.Lang.Object ReenterTransition { get; set; }
        public Java.Lang.Object ReturnTransition { get; set; }

        internal int State { get; set; }
        internal bool FromLayout { get; set; }
        internal bool InBackStack { get; set; }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
    }

    /// <summary>An activity with fragments; Back pops its fragment back stack first.</summary>
    public class FragmentActivity : Activity
    {
        private FragmentManager fragmentManager;

        public FragmentManager SupportFragmentManager => fragmentManager ??= new FragmentManager(this);

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
                base.OnBackPressed();
        }

        internal override void OnStateReached(int state) => SupportFragmentManager.ActivityStateChanged(state);

        internal override void CreateFragmentMenus(IMenu menu)
        {
            foreach (var fragment in SupportFragmentManager.Fragments.Where(f => f.HasOptionsMenu && f.State >= Fragment.ViewCreated))
                fragment.OnCreateOptionsMenu(menu, new MenuInflater());
        }

        internal override bool FragmentsItemSelected(IMenuItem item) =>
            SupportFragmentManager.Fragments.Any(f => f.HasOptionsMenu && f.State >= Fragment.ViewCreated && f.OnOptionsItemSelected(item));
    }

    /// <summary>
    /// The fragments of an activity. Transactions run on the main loop after Commit (at once with CommitNow or
    /// ExecutePendingTransactions); a fragment's view goes into the view of its container id. A transaction added to the back
    /// stack keeps the fragments it removes (their views destroyed) and is undone by PopBackStack.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        private readonly FragmentActivity activity;
        private readonly List<Fragment> added = new List<Fragment>();
        private readonly List<BackStackRecord> backStack = new List<BackStackRecord>();
        private readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }

        public event EventHandler BackStackChanged;

        public IList<Fragment> Fragments => added.ToList();

        public int BackStackEntryCount => backStack.Count;

        public IBackStackEntry GetBackStackEntryAt(int index) => backStack[index];

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => added.LastOrDefault(f => f.Id == id)
                                                    ?? backStack.SelectMany(r => r.Ops).Select(o => o.Fragment).LastOrDefault(f => f.Id == id);

        public Fragment FindFragmentByTag(string tag) => tag == null ? null : added.LastOrDefault(f => f.Tag == tag)
                                                                               ?? backStack.SelectMany(r => r.Ops).Select(o => o.Fragment).LastOrDefault(f => f.Tag == tag);

        public bool ExecutePendingTransactions()
        {
            var any = false;
            while (pending.Count > 0)
            {
                var transaction = pending[0];
                pending.RemoveAt(0);
                Execute(transaction);
                any = true;
            }
            return any;
        }

        public bool PopBackStackImmediate() => PopBackStackImmediate(null, 0);

        /// <summary>Pops back to the entry named (that one too with PopBackStackInclusive), or the last entry when name is null.</summary>
        public bool PopBackStackImmediate(string name, int flags)
        {
            ExecutePendingTransactions();
            var index = name == null ? backStack.Count - 1 : backStack.FindLastIndex(r => r.Name == name);
            if (index < 0)
                return false;
            if (name != null && (flags & PopBackStackInclusive) == 0)
                index++;
            if (index >= backStack.Count)
                return false;
            while (backStack.Count > index)
            {
                var record = backStack[backStack.Count - 1];
                backStack.RemoveAt(backStack.Count - 1);
                foreach (var op in Enumerable.Reverse(record.Ops))
                {
                    op.Fragment.InBackStack = backStack.Any(r => r.Ops.Any(o => o.Fragment == op.Fragment));
                    if (op.Add)
                        Detach(op.Fragment);
                    else
                        Attach(op.Fragment, op.Fragment.Id);
                }
            }
            Changed(true);
            return true;
        }

        internal void Commit(FragmentTransaction transaction, bool now)
        {
            // No check that the activity's state was already saved, where the support library
            // throws for a commit after onSaveInstanceState.
            pending.Add(transaction);
            if (now)
                ExecutePendingTransactions();
            else
                Looper.MainLooper.Post(() => ExecutePendingTransactions());
        }

        /// <summary>A &lt;fragment&gt; of a layout: added at once, its view made for the layout to hold.</summary>
        internal View AddFromLayout(Fragment fragment, int id, string tag, ViewGroup parent)
        {
            fragment.FromLayout = true;
            fragment.Tag = tag;
            if (!fragment.IsAdded)
                Attach(fragment, id);
            MoveTo(fragment, Math.Max(Fragment.ViewCreated, TargetState(fragment)));
            return fragment.View ?? throw new InvalidOperationException($"Fragment {fragment.GetType().Name} did not create a view.");
        }

        internal void ActivityStateChanged(int activityState)
        {
            ExecutePendingTransactions();
            foreach (var fragment in added.Concat(backStack.SelectMany(r => r.Ops).Select(o => o.Fragment)).Distinct().ToList())
                MoveTo(fragment, TargetState(fragment, activityState));
        }

        private void Execute(FragmentTransaction transaction)
        {
            var record = new BackStackRecord(transaction.BackStackName);
            foreach (var (command, containerId, fragment, tag) in transaction.Commands)
            {
                if (command != 'a')
                {
                    foreach (var removed in command == 'r' ? new[] { fragment } : added.Where(f => f.Id == containerId).ToArray())
                    {
                        removed.InBackStack |= transaction.AddToBackStackCalled;
                        record.Ops.Add((false, removed));
                        Detach(removed);
                    }
                }
                if (command != 'r')
                {
                    fragment.Tag = tag ?? fragment.Tag;
                    fragment.InBackStack |= transaction.AddToBackStackCalled;
                    record.Ops.Add((true, fragment));
                    Attach(fragment, containerId);
                }
            }
            if (transaction.AddToBackStackCalled)
                backStack.Add(record);
            Changed(transaction.AddToBackStackCalled);
        }

        private void Attach(Fragment fragment, int containerId)
        {
            fragment.Id = containerId;
            fragment.IsAdded = true;
            fragment.FragmentManager = this;
            added.Add(fragment);
            MoveTo(fragment, TargetState(fragment));
        }

        private void Detach(Fragment fragment)
        {
            added.Remove(fragment);
            fragment.IsAdded = false;
            MoveTo(fragment, TargetState(fragment));
        }

        private void Changed(bool backStackChanged)
        {
            if (backStackChanged)
                BackStackChanged?.Invoke(this, EventArgs.Empty);
            if (activity.State == Activity.Resumed)
                activity.InvalidateOptionsMenu();
        }

        private int TargetState(Fragment fragment) => TargetState(fragment, activity.State);

        private static int TargetState(Fragment fragment, int activityState)
        {
            var state = activityState == Activity.Destroyed ? Fragment.Initializing : activityState == Activity.Initialized ? Fragment.Initializing : activityState + 1;
            return fragment.IsAdded ? state : fragment.InBackStack ? Math.Min(state, Fragment.Created) : Fragment.Initializing;
        }

        private void MoveTo(Fragment fragment, int target)
        {
            while (fragment.State < target)
            {
                switch (fragment.State)
                {
                    case Fragment.Initializing:
                        fragment.Activity = activity;
                        fragment.OnAttach(activity);
                        // Every lifecycle call here gets a null Bundle, so nothing saved is
                        // restored, where the support library passes a fragment's saved state when
                        // it has one.
                        fragment.OnCreate(null);
                        break;
                    case Fragment.Created:
                        var container = fragment.FromLayout ? null : activity.FindViewById<ViewGroup>(fragment.Id)
                                                                     ?? throw new ArgumentException($"No view found for id 0x{fragment.Id:x} for fragment {fragment.GetType().Name}");
                        fragment.View = fragment.OnCreateView(LayoutInflater.From(activity), container, null);
                        if (fragment.View != null)
                        {
                            container?.AddView(fragment.View);
                            fragment.OnViewCreated(fragment.View, null);
                        }
                        fragment.OnActivityCreated(null);
                        break;
                    case Fragment.ViewCreated:
                        fragment.OnStart();
                        break;
                    default:
                        fragment.OnResume();
                        break;
                }
                fragment.State++;
            }
            while (fragment.State > target)
            {
                switch (fragment.State--)
                {
                    case Fragment.Resumed:
                        fragment.OnPause();
                        break;
                    case Fragment.Started:
                        fragment.OnStop();
                        break;
                    case Fragment.ViewCreated:
                        fragment.OnDestroyView();
                        (fragment.View?.Parent as ViewGroup)?.RemoveView(fragment.View);
                        fragment.View = null;
                        break;
                    default:
                        fragment.OnDestroy();
                        fragment.OnDetach();
                        fragment.Activity = null;
                        break;
                }
            }
        }

        public interface IBackStackEntry : IJavaObject
        {
            string Name { get; }
        }

        private class BackStackRecord : Java.Lang.Object, IBackStackEntry
        {
            public BackStackRecord(string name)
            {
                Name = name;
            }

            public string Name { get; }
            public List<(bool Add, Fragment Fragment)> Ops { get; } = new List<(bool, Fragment)>();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        /// <summary>'a'dd, 'r'emove or re'p'lace, with the container id.</summary>
        internal List<(char Command, int ContainerId, Fragment Fragment, string Tag)> Commands { get; } = new List<(char, int, Fragment, string)>();
        internal bool AddToBackStackCalled { get; private set; }
        internal string BackStackName { get; private set; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag = null) => Command('p', containerViewId, fragment, tag);

        public FragmentTransaction Remove(Fragment fragment) => Command('r', fragment.Id, fragment, null);

        public FragmentTransaction AddToBackStack(string name)
        {
            AddToBackStackCalled = true;
            BackStackName = name;
            return this;
        }

        public int Commit()
        {
            manager.Commit(this, false);
            // Always 0, even with AddToBackStack, where the support library returns the back stack
            // entry's id then and a negative number otherwise. A second Commit of the same
            // transaction runs it twice here instead of throwing.
            return 0;
        }

        /// <summary>
        /// Runs every pending transaction, not only this one, and accepts a transaction added to
        /// the back stack. The support library commits just this one and throws for a back-stack
        /// transaction.
        /// </summary>
        public void CommitNow() => manager.Commit(this, true);

        private FragmentTransaction Command(char command, int containerId, Fragment fragment, string tag)
        {
            Commands.Add((command, containerId, fragment, tag));
            return this;
        }
    }

    public class NotificationCompat
    {
        public const int PriorityMax = 2;

        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            /// <summary>
            /// Context and channelId are dropped, where the support library keeps the channel id
            /// for the notification.
            /// </summary>
            public Builder(Context context, string channelId)
            {
            }

            public Builder SetAutoCancel(bool autoCancel) => Set(() => notification.Flags = autoCancel ? notification.Flags | NotificationFlags.AutoCancel : notification.Flags & ~NotificationFlags.AutoCancel);

            public Builder SetSmallIcon(int icon) => Set(() => notification.Icon = icon);

            public Builder SetContentTitle(string title) => Set(() => notification.Extras.PutString(Notification.ExtraTitle, title));

            public Builder SetContentText(string text) => Set(() => notification.Extras.PutString(Notification.ExtraText, text));

            public Builder SetStyle(Style style) => Set(() => notification.Extras.PutString(Notification.ExtraBigText, (style as BigTextStyle)?.Text));

            public Builder SetContentIntent(PendingIntent intent) => Set(() => notification.ContentIntent = intent);

            public Builder SetPriority(int priority) => Set(() => notification.Priority = priority);

            public Builder SetVibrate(long[] pattern) => Set(() => notification.Vibrate = pattern);

            public Builder SetSound(Android.Net.Uri sound) => Set(() => notification.Sound = sound);

            public Builder SetDefaults(int defaults) => Set(() => notification.Defaults = defaults);

            /// <summary>
            /// Each call returns the same Notification object, so later setters change
            /// notifications already built. The support library builds a new one on each call.
            /// </summary>
            public Notification Build() => notification;

            private Builder Set(Action set)
            {
                set();
                return this;
            }
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            internal string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }
    }
}
