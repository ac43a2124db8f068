// Stand-in for Mono.Android's Android.Views namespace: View and ViewGroup holding their state and raising their events, touch
// events, gestures, menus, Window and window manager, animators; and Android.Views.InputMethods.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Java.Lang;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Right = 5,
        Top = 48,
        Bottom = 80,
        Start = 8388611,
        End = 8388613
    }

    public enum LayoutDirection
    {
        Ltr = 0
    }

    public enum FocusSearchDirection
    {
        Forward = 2,
        Down = 130
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 1024
    }

    [Flags]
    public enum ShowAsAction
    {
        IfRoom = 1,
        Always = 2,
        WithText = 4
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Mask = 255
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0
    }

    public interface IViewParent : IJavaObject
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    /// <summary>
    /// A view: it keeps its properties and raises its events; nothing is drawn. Layout attributes it reads: android:id,
    /// visibility, enabled, focusable, focusableInTouchMode, clickable, contentDescription, nextFocusForward.
    /// A tap is a Down then an Up MotionEvent given to DispatchTouchEvent: Touch handlers first, then OnTouchEvent, which
    /// gives focus to a view focusable in touch mode or else clicks it.
    /// </summary>
    public class View : Java.Lang.Object
    {
        private EventHandler click;
        private View focused;

        public View(Context context, IAttributeSet attrs = null)
        {
            Context = context;
            var editable = this is Android.Widget.EditText;
            Clickable = this is Android.Widget.Button;
            Focusable = editable || Clickable;
            FocusableInTouchMode = editable;
            if (attrs == null)
                return;
            var resources = Resources.Instance;
            Id = resources.ResolveId(Attribute(attrs, "id"));
            NextFocusForwardId = resources.ResolveId(Attribute(attrs, "nextFocusForward"));
            ContentDescription = resources.ResolveText(Attribute(attrs, "contentDescription"));
            Visibility = Attribute(attrs, "visibility") == "gone" ? ViewStates.Gone : Attribute(attrs, "visibility") == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            Enabled = Attribute(attrs, "enabled") != "false";
            Focusable = Flag(attrs, "focusable", Focusable);
            FocusableInTouchMode = Flag(attrs, "focusableInTouchMode", FocusableInTouchMode);
            Clickable = Flag(attrs, "clickable", Clickable);
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public event EventHandler Click
        {
            add
            {
                click += value;
                Clickable = true;
            }
            remove => click -= value;
        }

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public int NextFocusForwardId { get; set; }
        public string ContentDescription { get; set; }
        public float Alpha { get; set; } = 1;
        public IViewParent Parent { get; internal set; }
        /// <summary>
        /// Width and Height are never set here because nothing is laid out, so they stay 0; Android
        /// sets them at layout.
        /// </summary>
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// Always null here, while Android gives the window's token once the view is attached.
        /// </summary>
        public IBinder WindowToken => null;

        /// <summary>Posts to the main loop.</summary>
        public Handler Handler => new Handler(Looper.MainLooper);

        public View RootView => Parent is View parent ? parent.RootView : this;

        public bool IsFocused => RootView.focused == this;

        public View FindViewById(int id) => FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public bool RequestFocus() => RequestFocus(FocusSearchDirection.Down);

        /// <summary>Takes the focus of its window (raising FocusChange on the view that loses it and on this one).</summary>
        public bool RequestFocus(FocusSearchDirection direction)
        {
            // There is no touch mode here; Android, once touched, also refuses focus to a view
            // that is not FocusableInTouchMode.
            if (!Focusable || !Enabled || Visibility != ViewStates.Visible)
                return false;
            var root = RootView;
            var old = root.focused;
            if (old == this)
                return true;
            root.focused = this;
            old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public virtual bool PerformClick()
        {
            if (click == null)
                return false;
            click(this, EventArgs.Empty);
            return true;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null && Enabled)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // A lone Up acts here with no Down before it, while Android needs the Down to press
            // the view first; LongClickable is also ignored.
            if (Enabled && e.ActionMasked == MotionEventActions.Up)
            {
                if (FocusableInTouchMode && !IsFocused)
                    RequestFocus();
                else if (Clickable)
                    PerformClick();
            }
            return Clickable || FocusableInTouchMode;
        }

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        public void ClearAnimation()
        {
        }

        /// <summary>
        /// These three do nothing here, so OnSizeChanged and OnDraw are never called, unlike
        /// Android after a layout or redraw.
        /// </summary>
        public void PostInvalidate()
        {
        }

        public void RequestLayout()
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        internal virtual View FindViewTraversal(int id) => id == Id ? this : null;

        internal static string Attribute(IAttributeSet attrs, string name) => attrs?.GetAttributeValue(XmlAttributeSet.AndroidNamespace, name);

        private static bool Flag(IAttributeSet attrs, string name, bool defaultValue) => Attribute(attrs, name) is string value ? value == "true" : defaultValue;

        public class TouchEventArgs(bool handled, MotionEvent e) : EventArgs
        {
            public bool Handled { get; set; } = handled;
            public MotionEvent Event { get; } = e;
        }

        public class FocusChangeEventArgs(bool hasFocus) : EventArgs
        {
            public bool HasFocus { get; } = hasFocus;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            // Android throws IllegalStateException for this, not InvalidOperationException.
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent.");
            child.Parent = this;
            children.Insert(index < 0 ? children.Count : index, child);
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
                view.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children.ToList())
                RemoveView(child);
        }

        /// <summary>
        /// ViewGroup does not override DispatchTouchEvent here, so, unlike Android, a touch given
        /// to a group never reaches its children and this method is never asked.
        /// </summary>
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) => Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);

        internal override View FindViewTraversal(int id) => id == Id ? this : children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);
    }

    public class MotionEvent : Java.Lang.Object
    {
        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            RawX = x;
            RawY = y;
        }

        /// <summary>
        /// downTime, eventTime and metaState are dropped here, while Android keeps them on the
        /// event.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState) => new MotionEvent(action, x, y);

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public float RawX { get; }
        public float RawY { get; }
    }

    /// <summary>Turns touch events into gestures: a Down then an Up nearby is a tap; farther, a fling.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        /// <summary>
        /// A fixed slop in pixels here; Android reads it from ViewConfiguration for the display's
        /// density.
        /// </summary>
        private const float TouchSlop = 24;
        private readonly IOnGestureListener listener;
        private MotionEvent down;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            this.listener = listener;
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    down = e;
                    return listener.OnDown(e);
                case MotionEventActions.Move:
                    // Any Move scrolls here, while Android reports a scroll only after the finger
                    // has left the slop around the Down.
                    return down != null && listener.OnScroll(down, e, down.RawX - e.RawX, down.RawY - e.RawY);
                case MotionEventActions.Up when down != null:
                    var start = down;
                    down = null;
                    // Beyond the slop an Up is always a fling with zero velocities here; Android
                    // measures the velocity and calls OnFling only above its minimum.
                    return System.Math.Abs(e.RawX - start.RawX) < TouchSlop && System.Math.Abs(e.RawY - start.RawY) < TouchSlop
                        ? listener.OnSingleTapUp(e)
                        : listener.OnFling(start, e, 0, 0);
                default:
                    return false;
            }
        }

        public interface IOnGestureListener : IJavaObject
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;

            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;

            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }
    }

    public class VelocityTracker : Java.Lang.Object
    {
        public static VelocityTracker Obtain() => new VelocityTracker();
    }

    /// <summary>Sets the end values at once and runs the end action: nothing is animated.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View view;
        private float? alpha;
        private IRunnable endAction;

        internal ViewPropertyAnimator(View view)
        {
            this.view = view;
        }

        public ViewPropertyAnimator Alpha(float value)
        {
            alpha = value;
            return this;
        }

        public ViewPropertyAnimator SetDuration(long duration) => this;

        public ViewPropertyAnimator WithEndAction(IRunnable runnable)
        {
            endAction = runnable;
            return this;
        }

        public void Start()
        {
            if (alpha.HasValue)
                view.Alpha = alpha.Value;
            endAction?.Run();
        }
    }

    public interface IMenuItemOnMenuItemClickListener : IJavaObject
    {
        bool OnMenuItemClick(IMenuItem item);
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        string Title { get; }
        bool IsEnabled { get; }
        IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum);
        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
        IMenuItem SetEnabled(bool enabled);
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        int Size();
        IMenuItem GetItem(int index);

        /// <summary>A tap on the item: its click listener, else the activity's and the fragments' OnOptionsItemSelected.</summary>
        bool PerformIdentifierAction(int id, int flags);
    }

    public class MenuInflater : Java.Lang.Object
    {
    }

    internal class Menu : Java.Lang.Object, IMenu
    {
        private readonly Activity activity;
        private readonly List<MenuItem> items = new List<MenuItem>();

        public Menu(Activity activity)
        {
            this.activity = activity;
        }

        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, activity.GetString(titleRes));

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(itemId, title);
            items.Add(item);
            return item;
        }

        public int Size() => items.Count;

        public IMenuItem GetItem(int index) => items[index];

        public bool PerformIdentifierAction(int id, int flags)
        {
            var item = items.FirstOrDefault(i => i.ItemId == id);
            return item != null && item.IsEnabled
                   && (item.Listener?.OnMenuItemClick(item) == true || activity.OnOptionsItemSelected(item) || activity.FragmentsItemSelected(item));
        }

        private class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int itemId, string title)
            {
                ItemId = itemId;
                Title = title;
            }

            public int ItemId { get; }
            public string Title { get; }
            public bool IsEnabled { get; private set; } = true;
            public IMenuItemOnMenuItemClickListener Listener { get; private set; }

            public IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum) => this;

            public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener)
            {
                Listener = menuItemClickListener;
                return this;
            }

            public IMenuItem SetEnabled(bool enabled)
            {
                IsEnabled = enabled;
                return this;
            }
        }
    }

    /// <summary>An activity's window: its views hang under DecorView (a FrameLayout with id android:id/content).</summary>
    public class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            DecorView = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
        }

        public ViewGroup DecorView { get; }

        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>The screen of the display metrics of the app's resources.</summary>
    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Same as GetSize here, unlike Android, where the real size also counts the area taken by
        /// system decorations such as the navigation bar.
        /// </summary>
        public void GetRealSize(Point outSize) => GetSize(outSize);

        public void GetSize(Point outSize)
        {
            outSize.X = Resources.Instance.DisplayMetrics.WidthPixels;
            outSize.Y = Resources.Instance.DisplayMetrics.HeightPixels;
        }

        /// <summary>
        /// Only width, height and density are copied; Android fills all of the metrics, including
        /// ScaledDensity and Xdpi.
        /// </summary>
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = Resources.Instance.DisplayMetrics.WidthPixels;
            outMetrics.HeightPixels = Resources.Instance.DisplayMetrics.HeightPixels;
            outMetrics.Density = Resources.Instance.DisplayMetrics.Density;
        }
    }
}

namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object
    {
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    public enum ImeAction
    {
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing and returns true here for any token, even the null one WindowToken gives;
        /// Android hides the keyboard only when the token matches its served view's window.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}
