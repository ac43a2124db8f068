/*
 * Searches a view tree depth-first for the first enabled, visible, focusable EditText, focuses it
 * and simulates a tap on it; the result tells whether such a field was found.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Commands;
using MvvmCross.Droid.Support.V4;
using Valvonix.Services;

namespace Jalvarex.Droid.Views.Common
{
	public static class FormExtensions
	{
		public static bool FocusFirstEnabled(this ViewGroup group)
		{
			if (group == null)
				throw new ArgumentNullException(nameof(group));

			// see http://stackoverflow.com/a/6985578/1011815
			var count = group.ChildCount;
			for (var n = 0; n < count; n++)
			{
				var v = group.GetChildAt(n);
				if (v is EditText && v.Enabled && v.Visibility == ViewStates.Visible && (v.Focusable || v.FocusableInTouchMode))
				{
                    v.RequestFocus();
                    // The delayed down and up events at (0,0) run on the caller's synchronization
                    // context, which is captured now, so the caller must be on a thread that has
                    // one, such as the UI thread.
                    Task.Delay(100).ContinueWith(t =>
                    {
                        var now = SystemClock.UptimeMillis();
                        v.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, 0, 0, 0));
                        v.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Up, 0, 0, 0));
                    }, TaskScheduler.FromCurrentSynchronizationContext());
					return true;
				}
				var g = v as ViewGroup;
				if (g != null && FocusFirstEnabled(g))
					return true;
			}

			return false;
		}
    }
}
