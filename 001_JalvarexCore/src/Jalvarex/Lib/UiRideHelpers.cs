/*
 * Formats a ride's distance, speed and duration into styled rich strings, choosing metric or
 * imperial units from the current region and the decimal separator from the current culture.
 */
using Jalvarex.Lib.Models.Infra;
using System;
using System.Globalization;

namespace Jalvarex.Lib
{
    internal static class UiRideHelpers
    {
        public static Tuple<RichString, RichString, RichString> ConvertRideInfos(long distanceMeters, TimeSpan duration, float speedMeterPerSecond)
        {
            var isMetric = RegionInfo.CurrentRegion.IsMetric;
            float distance;
            int speed;
            string distanceUnitString;
            string speedUnitString;
            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (isMetric)
            {
                distance = distanceMeters / 1000.0f;
                // Meters per second times 3.6 gives km/h, floored: 10 m/s shows 36 km/h; the
                // imperial branch uses 2.23694 mph per m/s.
                speed = (int)Math.Floor(speedMeterPerSecond * 3.6f);
                distanceUnitString = "km";
                speedUnitString = "km/h";
            }
            else
            {
                distance = distanceMeters / 1609.344f;
                speed = (int)Math.Floor(speedMeterPerSecond * 2.23694f);
                distanceUnitString = "mi";
                speedUnitString = "mph";
            }

            // The distance is split into a big integer part and two truncated decimals in a
            // smaller font: 12345 m gives "12", then the separator, "34" and "km".
            var bigPart = (int)Math.Truncate(distance);
            var decimals = Math.Truncate((distance - bigPart) * 100.0f);
            var distanceString = new RichString
            {
                new RichPart(bigPart.ToString(), RichStyle.BigFont0),
                new RichPart(string.Format("{0}{1:0#} {2}", decimalSeparator, decimals, distanceUnitString), RichStyle.SmallFont0),
            };

            var speedString = new RichString
            {
                new RichPart(speed.ToString(), RichStyle.BigFont),
                new RichPart(speedUnitString, RichStyle.SmallFont),
            };

            RichString durationString;
            // Hours and minutes are shown when hours exist, else minutes:seconds, else bare
            // seconds: 75 s gives "1:15", and 42 s gives "42" with a small "s".
            if (duration.Hours > 0)
                durationString = new RichString { new RichPart(duration.Hours + "h" + duration.Minutes.ToString("00"), RichStyle.BigFont) };
            else if (duration.Minutes > 0)
                durationString = new RichString { new RichPart(duration.Minutes + ":" + duration.Seconds.ToString("00"), RichStyle.BigFont) };
            else
                durationString = new RichString { new RichPart(duration.Seconds.ToString(), RichStyle.BigFont), new RichPart("s", RichStyle.SmallFont) };

            return Tuple.Create(distanceString, speedString, durationString);
        }

    }
}
