/*
 * Records one crash alert for a trip, with cancel flags for the app and ecall sides, an app
 * confirm flag, the time it was sent to ecall and recent positions.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Jalvarex.ApiSharedPcl.Entities
{
    public class CrashAlert
    {
        public int Id { get; set; }
        public int TripId { get; set; }

        public Guid UniqueId { get; set; }
        public Trip Trip { get; set; }
        public DateTimeOffset DateCreated { get; set; }

        public bool IsCancelledByApp { get; set; }

        public bool IsConfirmedByApp { get; set; }

        public bool IsCancelledByEcall { get; set; }

        /// <summary>
        /// Computed from the two cancel flags and kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsCancelled => IsCancelledByApp || IsCancelledByEcall;

        public DateTimeOffset? DateSentEcall { get; set; }

        public List<GeoPosition> LastGeoPositions { get; set; }
    }
}
