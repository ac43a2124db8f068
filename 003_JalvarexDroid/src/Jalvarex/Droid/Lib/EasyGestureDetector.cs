/*
 * Turns GestureDetector callbacks into optional delegate calls. Single taps go to TapAction,
 * scrolls go to PanAction, and flings become one of four directional swipes when their travel
 * passes a density-scaled threshold. Every callback returns true.
 */
using System;
using Android.Graphics;
using Android.Support.V7.Content.Res;
using Android.Views;

namespace Jalvarex.Droid.Lib
{
	public class EasyGestureDetector : GestureDetector.SimpleOnGestureListener
	{
		public Action<MotionEvent> TapAction { get; set; }
        public Action<MotionEvent> SwipeLeftAction { get; set; }
        public Action<MotionEvent> SwipeRightAction { get; set; }
        public Action<MotionEvent> SwipeTopAction { get; set; }
        public Action<MotionEvent> SwipeBottomAction { get; set; }
		public Action<MotionEvent, MotionEvent> PanAction { get; set; }

		public float Density { get; set; }
		const int SwipeThresholdInPoints = 40;

        public override bool OnSingleTapUp(MotionEvent e)
        {
            TapAction?.Invoke(e);
            return true;
        }

		public override bool OnScroll(MotionEvent initialDown, MotionEvent currentMove, float distanceX, float distanceY)
		{
			PanAction?.Invoke(initialDown, currentMove);
			return true;
		}

		public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			// Travel uses the raw screen coordinates of the fling's first and last events, and the
			// horizontal test wins. With Density 2 the threshold is 80 px, so a move of 50 px
			// across and 90 px down fires SwipeBottomAction.
			var deltaX = e2.RawX - e1.RawX;
			var deltaY = e2.RawY - e1.RawY;

			if (Math.Abs(deltaX) > SwipeThresholdInPoints * Density) {
                if (deltaX > 0) 
				    SwipeRightAction?.Invoke(e2);
                else
                    SwipeLeftAction?.Invoke(e2);
			} else if (Math.Abs(deltaY) > SwipeThresholdInPoints * Density) {
				if (deltaY > 0)
					SwipeBottomAction?.Invoke(e2);
				else
					SwipeTopAction?.Invoke(e2);
			}
			return true;
		}

	}
}
