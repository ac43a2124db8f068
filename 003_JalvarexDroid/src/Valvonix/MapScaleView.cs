using System;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Valvonix
{
    /// <summary>
    /// A map's scale bar, shown as its text: the longest round distance (1, 2 or 5 times a power of ten metres) that a bar of
    /// MaxWidthDp spans at the map's zoom and latitude, e.g. "50 m" or "10 km". Nothing is drawn.
    /// </summary>
    public class MapScaleView : TextView
    {
        // Google Maps shows the equator (40,075,016.686 m) in 256 dp at zoom 0, twice as long at each zoom level.
        private const double EquatorMetresPerDp = 40075016.686 / 256;
        private const double MaxWidthDp = 100;

        public MapScaleView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void Update(float zoom, double latitude)
        {
            // Metres a MaxWidthDp bar spans. At zoom 10 on the equator: 40,075,016.686 / 256 /
            // 1024 × 100 ≈ 15,287 m.
            var maxMetres = EquatorMetresPerDp * Math.Cos(latitude * Math.PI / 180) / Math.Pow(2, zoom) * MaxWidthDp;
            // Largest power of ten not above maxMetres, e.g. 10,000 for 15,287.
            var power = Math.Pow(10, Math.Floor(Math.Log10(maxMetres)));
            // Tries 5, 2, then 1 times the power; 1 × power never exceeds maxMetres. For 15,287:
            // 50,000 and 20,000 are too long, so 10,000 is chosen.
            var metres = new[] { 5, 2, 1 }.Select(f => f * power).FirstOrDefault(m => m <= maxMetres);
            // Division is in double, so 2,000 m shows as "2 km".
            Text = metres >= 1000 ? $"{metres / 1000} km" : $"{metres} m";
        }
    }
}
