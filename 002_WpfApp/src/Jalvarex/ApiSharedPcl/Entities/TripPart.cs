/*
 * One trip segment with its own start, optional end and distance, linked by int and Guid trip ids.
 */
using System;
using Newtonsoft.Json;

namespace Jalvarex.ApiSharedPcl.Entities
{
    public class TripPart
    {
        public int Id { get; set; }
        public Guid UniqueId { get; set; }

        public int TripId { get; set; }

        public Guid TripUniqueId { get; set; }

        public DateTimeOffset DateStart { get; set; }
        public DateTimeOffset? DateEnd { get; set; }
        public int Distance { get; set; }


        /// <summary>
        /// Kept out of JSON, so it never travels with the part.
        /// </summary>
        [JsonIgnore]
        public int DistanceToLastSent { get; set; }
    }
}
