/*
 * Picks a transition and an activity-finishing call by the running API level, so callers get a
 * Slide where the platform has one and a Fade or a plain Finish otherwise.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.Text;
using Android.Transitions;
using Android.Views;
using Java.Util;

namespace Jalvarex.Droid.Lib
{
	public static class CompatLib
	{
		public static Transition CreateSlideTransition(GravityFlags slideEdge)
		{
			if ((int)Build.VERSION.SdkInt >= 22)
				return new Slide(slideEdge);
            if ((int)Build.VERSION.SdkInt >= 21)
			{
				// Layout direction comes from the default locale, not from a view. In a
				// right-to-left locale Start becomes Right and End becomes Left, while Top,
				// Bottom, Left and Right pass through unchanged.
				var isLtr = TextUtilsCompat.GetLayoutDirectionFromLocale(Locale.Default) == (int)Android.Views.LayoutDirection.Ltr;
                //Convert from Start/End to Left/Right for Lollipop
                if (slideEdge == GravityFlags.Start)
					slideEdge = isLtr ? GravityFlags.Left : GravityFlags.Right;
                else if (slideEdge == GravityFlags.End)
					slideEdge = isLtr ? GravityFlags.Right : GravityFlags.Left;

				return new Slide(slideEdge);
			}
            // doesn't support Slide, just fallback to Fade.
			return new Fade();
		}

		public static void FinishAndRemoveTaskCompat(this Activity activity)
		{
			if ((int)Build.VERSION.SdkInt >= 21)
			{
				activity.FinishAndRemoveTask();
			}
			else activity.Finish();
		}
	}
}
