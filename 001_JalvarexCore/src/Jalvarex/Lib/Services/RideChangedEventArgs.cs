/*
 * Event data reporting a ride's distance in whole meters, its elapsed time and its speed; every
 * property stays publicly settable.
 */
using System;

namespace Jalvarex.Lib.Services
{
    public class RideChangedEventArgs : EventArgs
    {
        public int DistanceMeters { get; set; }
        public TimeSpan Duration { get; set; }
        public float SpeedMeterPerSecond { get; set; }

        /// <summary>
        /// Stores the three values as given; speed is not derived from distance and duration.
        /// </summary>
        public RideChangedEventArgs(int distanceMeters, TimeSpan duration, float speedMeterPerSecond)
        {
            DistanceMeters = distanceMeters;
            Duration = duration;
            SpeedMeterPerSecond = speedMeterPerSecond;
        }

    }

}
