/*
 * Describes a trip by ids, start, optional end and the cause that ended it; its parts are kept out
 * of JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Jalvarex.ApiSharedPcl.Entities
{
    public enum EndCause
    {
        NotEnded,
        UserStopped,
        LocationDisabled,
        UserCrashStopped,
        JalvarexDisconnected,
        TooOld,
        ApplicationClosed,
        /// <summary>
        /// None and LocationPermissionDenied are aliases sharing the values of NotEnded (0) and
        /// LocationDisabled (2).
        /// </summary>
        None = NotEnded,
        LocationPermissionDenied = LocationDisabled
    }

    public class Trip
    {
        public int Id { get; set; }
        public Guid UniqueId { get; set; }
        public DateTimeOffset DateStart { get; set; }
        public DateTimeOffset? DateEnd { get; set; }
        public EndCause EndCause { get; set; }

        [JsonIgnore]
        public List<TripPart> TripParts { get; set; }
    }
}
