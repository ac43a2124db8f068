// Stand-in for the Android Support libraries (v4 View/Widget/Text/Content, v7 AppCompat and RecyclerView, Design, Transition):
// the widgets keep their state, nothing is drawn or animated.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
    }

    /// <summary>Shares an app's file with other apps by a content URI (the paths resource is not read: any file may be shared).</summary>
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            ContentResolver.Share($"content://{authority}/files/{System.IO.Path.GetFileName(file.Path)}", file.Path);
    }
}

namespace Android.Support.V4.Text
{
    public static class TextUtilsCompat
    {
        /// <summary>
        /// Always left-to-right, whatever the locale; the support library gives right-to-left for
        /// locales written that way, such as Arabic or Hebrew.
        /// </summary>
        public static int GetLayoutDirectionFromLocale(Java.Util.Locale locale) => (int)LayoutDirection.Ltr;
    }
}

namespace Android.Support.V4.View
{
    public static class ViewCompat
    {
        /// <summary>
        /// Does nothing here, unlike the support library, which turns the view's nested scrolling
        /// on or off.
        /// </summary>
        public static void SetNestedScrollingEnabled(Android.Views.View view, bool enabled)
        {
        }
    }

    public static class GravityCompat
    {
        public const int Start = (int)GravityFlags.Start;
    }

    public class GestureDetectorCompat : GestureDetector
    {
        public GestureDetectorCompat(Context context, IOnGestureListener listener) : base(context, listener)
        {
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;

        private bool open;

        public DrawerLayout(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public int DrawerLockMode { get; private set; }

        /// <summary>
        /// One flag stands for every drawer: gravity and animate are ignored, and IsDrawerOpen
        /// answers the same for any gravity, where the support library tracks each drawer by its
        /// edge.
        /// </summary>
        public void OpenDrawer(int gravity, bool animate) => open = true;

        public void CloseDrawers() => open = false;

        public bool IsDrawerOpen(int drawerGravity) => open;

        /// <summary>
        /// Only stores the mode; the support library also closes an open drawer when it is set to
        /// LockModeLockedClosed, so here IsDrawerOpen stays true after locking.
        /// </summary>
        public void SetDrawerLockMode(int lockMode) => DrawerLockMode = lockMode;
    }

    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class ContentLoadingProgressBar : ProgressBar
    {
        public ContentLoadingProgressBar(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        /// <summary>
        /// Shows and hides at once; the support library waits a short delay before showing and
        /// keeps the bar shown for a minimum time.
        /// </summary>
        public void Show() => Visibility = ViewStates.Visible;

        public void Hide() => Visibility = ViewStates.Gone;
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
    }

    /// <summary>The action bar shown by a toolbar: its title and visibility are the toolbar's.</summary>
    public class ActionBar : Java.Lang.Object
    {
        private readonly Android.Support.V7.Widget.Toolbar toolbar;

        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            this.toolbar = toolbar;
        }

        public string Title
        {
            get => toolbar.Title;
            set => toolbar.Title = value;
        }

        public bool IsShowing => toolbar.Visibility == ViewStates.Visible;

        public bool DisplayHomeAsUp { get; private set; }

        /// <summary>
        /// Ignored here; AppCompat hides or shows the title with it.
        /// </summary>
        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUp = showHomeAsUp;

        public void Hide() => toolbar.Visibility = ViewStates.Gone;

        public void Show() => toolbar.Visibility = ViewStates.Visible;
    }
}

namespace Android.Support.V7.Content.Res
{
    public static class AppCompatResources
    {
    }
}

namespace Android.Support.V7.Widget
{
    /// <summary>A toolbar; a tap on its navigation button is <see cref="PerformNavigationClick"/>.</summary>
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        public string Title { get; set; }

        public Drawable NavigationIcon { get; set; }

        public void PerformNavigationClick() => NavigationClick?.Invoke(this, new NavigationClickEventArgs());

        public class NavigationClickEventArgs : EventArgs
        {
        }
    }

    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    /// <summary>Shows every item of its adapter: one child view (a bound view holder) per position, made again on each notify.</summary>
    public class RecyclerView : ViewGroup
    {
        private readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        private Adapter adapter;

        public RecyclerView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter value)
        {
            if (adapter != null)
                adapter.Owner = null;
            adapter = value;
            if (adapter != null)
                adapter.Owner = this;
            Refresh();
        }

        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);

        private void Refresh()
        {
            RemoveAllViews();
            for (var position = 0; position < (adapter?.ItemCount ?? 0); position++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(position));
                holder.AdapterPosition = position;
                adapter.OnBindViewHolder(holder, position);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Owner { get; set; }

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged() => Owner?.Refresh();

            public void NotifyItemMoved(int fromPosition, int toPosition) => Owner?.Refresh();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(Android.Views.View itemView)
            {
                ItemView = itemView;
            }

            public Android.Views.View ItemView { get; }

            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
        }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Vertical = 1;

        public DividerItemDecoration(Context context, int orientation)
        {
        }
    }
}

namespace Android.Support.V7.Widget.Helper
{
    /// <summary>Drag and swipe of a RecyclerView's items, through its callback (no touch gestures of its own).</summary>
    public class ItemTouchHelper : Android.Support.V7.Widget.RecyclerView.ItemDecoration
    {
        public const int Up = 1;
        public const int Down = 2;

        public ItemTouchHelper(Callback callback)
        {
            TouchCallback = callback;
        }

        public Callback TouchCallback { get; }

        public Android.Support.V7.Widget.RecyclerView RecyclerView { get; private set; }

        /// <summary>
        /// Only stores the list; the support library also adds this helper as an item decoration
        /// and touch listener of the RecyclerView.
        /// </summary>
        public void AttachToRecyclerView(Android.Support.V7.Widget.RecyclerView recyclerView) => RecyclerView = recyclerView;

        public abstract class Callback : Java.Lang.Object
        {
            public virtual bool IsLongPressDragEnabled => true;

            public virtual bool IsItemViewSwipeEnabled => true;

            /// <summary>
            /// The support library also puts swipeFlags | dragFlags in the lowest byte (the idle
            /// state), which stays zero here: drag Up | Down = 3 with no swipe gives 0x30000 here
            /// and 0x30003 there.
            /// </summary>
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) => swipeFlags << 8 | dragFlags << 16;

            public abstract int GetMovementFlags(Android.Support.V7.Widget.RecyclerView recyclerView, Android.Support.V7.Widget.RecyclerView.ViewHolder viewHolder);

            public abstract bool OnMove(Android.Support.V7.Widget.RecyclerView recyclerView, Android.Support.V7.Widget.RecyclerView.ViewHolder viewHolder, Android.Support.V7.Widget.RecyclerView.ViewHolder target);

            public virtual void OnMoved(Android.Support.V7.Widget.RecyclerView recyclerView, Android.Support.V7.Widget.RecyclerView.ViewHolder viewHolder, int fromPos,
                                        Android.Support.V7.Widget.RecyclerView.ViewHolder target, int toPos, int x, int y)
            {
            }

            public abstract void OnSwiped(Android.Support.V7.Widget.RecyclerView.ViewHolder viewHolder, int direction);
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class TextInputEditText : Android.Support.V7.Widget.AppCompatEditText
    {
        public TextInputEditText(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public bool Expanded { get; private set; } = true;

        public void SetExpanded(bool expanded, bool animate) => Expanded = expanded;
    }

    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class NavigationView : FrameLayout
    {
        public NavigationView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }
}

namespace Android.Support.Transitions
{
    /// <summary>A transition of the support library: it keeps its listeners; nothing runs it (BeginDelayedTransition does nothing).</summary>
    public class Transition : Java.Lang.Object
    {
        private readonly List<ITransitionListener> listeners = new List<ITransitionListener>();

        public Transition()
        {
        }

        public Transition(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public Transition AddListener(ITransitionListener listener)
        {
            listeners.Add(listener);
            return this;
        }

        public Transition RemoveListener(ITransitionListener listener)
        {
            listeners.Remove(listener);
            return this;
        }

        public virtual void CaptureStartValues(TransitionValues transitionValues)
        {
        }

        public virtual void CaptureEndValues(TransitionValues transitionValues)
        {
        }

        public virtual Android.Animation.Animator CreateAnimator(ViewGroup sceneRoot, TransitionValues startValues, TransitionValues endValues) => null;

        public interface ITransitionListener : IJavaObject
        {
        }
    }

    public class TransitionValues : Java.Lang.Object
    {
        public Android.Views.View View { get; set; }
        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();
    }

    public class TransitionSet : Transition
    {
        public const int OrderingTogether = 0;

        /// <summary>
        /// The ordering is ignored and not stored, unlike the support library.
        /// </summary>
        public TransitionSet SetOrdering(int ordering) => this;
    }

    public class AutoTransition : TransitionSet
    {
    }

    public static class TransitionManager
    {
        public static void BeginDelayedTransition(ViewGroup sceneRoot, Transition transition)
        {
        }
    }
}
