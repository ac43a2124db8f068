/*
 * A ScrollView that never takes touches from its children and refuses gestures that begin on its
 * own surface, so the user cannot drag it.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Valvonix.Droid.Lib.Ui
{
    [Register("valvonix.droid.lib.ui.NoScrollView")]
    public class NoScrollView : ScrollView
    {
        public NoScrollView(Context context) : base(context)
        {
        }

        public NoScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public NoScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Returning false on Down means this view does not claim the gesture, so the rest of
            // that gesture is not delivered here.
            if (e.Action == MotionEventActions.Down) return false;
            return base.OnTouchEvent(e);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // On Down, ancestors are told not to intercept this gesture, and always returning
            // false leaves every touch with the child views.
            if (ev.ActionMasked == MotionEventActions.Down)
                Parent?.RequestDisallowInterceptTouchEvent(true);
            return false;
        }
    }
}
