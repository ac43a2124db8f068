/*
 * Holds a subscription's start and end instants with a hash over both.
 */
using System;

namespace Jalvarex.ApiModels.Entities
{
    public class SubscriptionInfo
    {
        public DateTimeOffset DateStart { get; set; }

        public DateTimeOffset DateEnd { get; set; }

        /// <summary>
        /// Same 27/13 fold as the other entities, start date first, then end date.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 27;
                hash = (13 * hash) + DateStart.GetHashCode();
                hash = (13 * hash) + DateEnd.GetHashCode();
                return hash;
            }
        }
    }
}
