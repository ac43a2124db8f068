/*
 * Computes the great-circle distance in meters between two positions with the haversine formula,
 * as an extension method on GeoPosition.
 */
using System;
using Jalvarex.ApiSharedPcl.Entities;

namespace Jalvarex.Lib.Tools
{
	public static class DistanceHelper
	{
		public static double DistanceMeters(this GeoPosition fromLocation, GeoPosition toLocation)
		{
			var fromLatRad = fromLocation.Latitude * Math.PI / 180;
			var toLatRad = toLocation.Latitude * Math.PI / 180;
			var fromLonRad = fromLocation.Longitude * Math.PI / 180;
			var halfDeltaLonRad = (toLocation.Longitude * Math.PI / 180 - fromLonRad) / 2;

			// a is the squared half-chord; atan2 turns it into the central angle, which is then
			// scaled by a fixed 6376.5 km radius.
			var a = Math.Pow(Math.Sin((toLatRad - fromLatRad) / 2), 2) + Math.Cos(fromLatRad) * Math.Cos(toLatRad) * Math.Pow(Math.Sin(halfDeltaLonRad), 2);

            var EarthAverageRadiusInMeters = 6376.5e3;
			return 2 * EarthAverageRadiusInMeters * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		}
	}
}
