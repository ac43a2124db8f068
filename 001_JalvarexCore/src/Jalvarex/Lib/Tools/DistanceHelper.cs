using System;
using Jalvarex.ApiSharedPcl.Entities;

namespace Jalvarex.Lib.Tools
{
	public static class DistanceHelper
	{
		public static double DistanceMeters(this GeoPosition fromLocation, GeoPosition toLocation)
		{
			var fromRad = fromLocation.Latitude * Math.PI / 180;
			var toRad = toLocation.Latitude * Math.PI / 180;
			var lonRad1 = fromLocation.Longitude * Math.PI / 180;
			var deltaLong = (toLocation.Longitude * Math.PI / 180 - lonRad1) / 2;

			var a = Math.Pow(Math.Sin((toRad - fromRad) / 2), 2) + Math.Cos(fromRad) * Math.Cos(toRad) * Math.Pow(Math.Sin(deltaLong), 2);

            var EarthAverageRadiusInMeters = 6376.5e3;
			return 2 * EarthAverageRadiusInMeters * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		}
	}
}
