/*
 * Converts between dp and pixels with the application's display density; at density 3, 16 dp is 48
 * px.
 */
using Android.App;

namespace Jalvarex.Droid.Lib
{
	public class DpPxUtils
	{
		public static float DpToPx(float dp)
		{
			var scale = Application.Context.Resources.DisplayMetrics.Density;
			return dp * scale;
		}

		public static float PxToDp(float px)
		{
			var scale = Application.Context.Resources.DisplayMetrics.Density;
			return px / scale;
		}
	}
}
