/*
 * Attaches an EasyGestureDetector to a view and hands back a handle that detaches it.
 * DetectGesture fills the detector's delegates and density and wraps the detector in a
 * GestureDetectorCompat. GestureSubscription then feeds every Touch event of the view into that
 * detector until it is disposed.
 */
using System;
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace Jalvarex.Droid.Lib
{
	public static class EasyGestureDetectorExtensions
	{
		public static IDisposable DetectGesture(this Context context, View view,
		                                        Action<MotionEvent> swipeLeftAction = null,
		                                        Action<MotionEvent> swipeRightAction = null,
		                                        Action<MotionEvent> swipeTopAction = null,
		                                        Action<MotionEvent> swipeBottomAction = null,
                                                Action<MotionEvent> tapAction = null)
		{
			var easyGestureDetector = new EasyGestureDetector
			{
				SwipeLeftAction = swipeLeftAction,
				SwipeRightAction = swipeRightAction,
				SwipeBottomAction = swipeBottomAction,
				SwipeTopAction = swipeTopAction,
				Density = context.Resources.DisplayMetrics.Density,
                TapAction = tapAction
			};

			var gestureRecognizer = new GestureDetectorCompat(context, easyGestureDetector);

			return new GestureSubscription(gestureRecognizer, view);
		}

		private sealed class GestureSubscription : IDisposable
		{
			readonly GestureDetectorCompat gestureRecognizer;
			readonly View view;

			public GestureSubscription(GestureDetectorCompat gestureRecognizer, View view)
			{
				this.gestureRecognizer = gestureRecognizer;
				this.view = view;
				view.Touch += OnViewOnTouch;
			}

			void OnViewOnTouch(object sender, View.TouchEventArgs args)
			{
				gestureRecognizer.OnTouchEvent(args.Event);
			}

			/// <summary>
			/// Unhooks the Touch handler before disposing the detector, so no later touch reaches
			/// it; detection lasts until the caller disposes the returned handle.
			/// </summary>
			public void Dispose()
			{
				view.Touch -= OnViewOnTouch;
				gestureRecognizer.Dispose();
			}
		}
	}
}
