/*
 * Makes a text input in a fragment act as a selector: it cannot be typed into, and gaining focus
 * runs a command, then moves focus to the field's forward neighbour.
 */
using System;
using Android.Views;
using MvvmCross.Commands;
using MvvmCross.Droid.Support.V4;
using Valvonix.Services;

namespace Jalvarex.Droid.Lib
{
	public static class FragmentExtensions
	{
		public static void SetupTextViewAsSelector(this MvxFragment fragment, int resourceId, IMvxAsyncCommand command)
		{
			// fragment.View must already exist when this is called, so the call belongs after the
			// fragment's view is created.
			var textView = fragment.View.FindViewById<Android.Support.Design.Widget.TextInputEditText>(resourceId);
            textView.LongClickable = false;
            textView.KeyListener = null;
            textView.Focusable = true;
			textView.FocusChange += async (sender, args) =>
			{
				if (args.HasFocus)
				{
					await command.ExecuteAsync();
                    try
                    {
                        // A NextFocusForwardId of 0 means none is set, so focus stays where it is;
                        // an id that finds no view is passed to Vap.Error instead.
                        if (textView.NextFocusForwardId != 0)
                        {
                            var nextView = fragment.View.FindViewById(textView.NextFocusForwardId);
                            if (nextView == null)
                                Vap.Error($"SetupTextViewAsSelector NextFocusForwardId not found: {textView.NextFocusForwardId}");
                            else
                                nextView.RequestFocus(FocusSearchDirection.Forward);
                        }
                    }
                    catch (NullReferenceException)
                    {
                        Vap.Error($"SetupTextViewAsSelector: NullReferenceException textView:{textView} fragment:{fragment} fragmentView:{fragment?.View} nextView:{fragment?.View?.FindViewById(textView?.NextFocusForwardId ?? 0)}");
					}
				}
			};
		}
	}
}
