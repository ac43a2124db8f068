/*
 * One position sample for a trip: time, latitude, longitude, horizontal precision, direction and
 * an optional speed that stays null when none is given.
 */
using System;

namespace Jalvarex.ApiSharedPcl.Entities
{
    public class GeoPosition
    {
        public int Id { get; set; }
        public Guid UniqueId { get; set; }

        public int TripId { get; set; }

        public Guid TripUniqueId { get; set; }

        public DateTimeOffset DateCreated { get; set; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int HorizontalPrecision { get; set; }

        public short Direction { get; set; }

        public double? Speed { get; set; }
    }
}
