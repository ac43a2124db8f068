// Stand-in for Mono.Android's Android.Locations namespace: providers enabled unless the host turns location off, fixes given by the
// host, a geocoder over a short table of countries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Speed { get; set; }
        public bool HasSpeed { get; set; }
        public float Accuracy { get; set; }
        public bool HasAccuracy { get; set; }
        public float Bearing { get; set; }
        public bool HasBearing { get; set; }

        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public long Time { get; set; }
    }

    /// <summary>The "location" system service. The host gives fixes with <see cref="SetLocation"/>; they reach the registered listeners.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";
        public const string KeyProviderEnabled = "providerEnabled";
        public const string KeyStatusChanged = "status";
        public const string ModeChangedAction = "android.location.MODE_CHANGED";
        public const string ProvidersChangedAction = "android.location.PROVIDERS_CHANGED";

        private readonly Dictionary<object, (Action<Location> OnFix, Looper Looper)> listeners = new Dictionary<object, (Action<Location>, Looper)>();
        private Location last;

        public IList<string> AllProviders => new List<string> { PassiveProvider, GpsProvider, NetworkProvider };

        /// <summary>The phone's location setting: off, only the passive provider is enabled.</summary>
        public bool Enabled { get; set; } = true;

        public IList<string> GetProviders(bool enabledOnly) => enabledOnly && !Enabled ? new List<string> { PassiveProvider } : AllProviders;

        /// <summary>
        /// The provider argument is ignored: every provider gets the last fix given to SetLocation,
        /// or null before the first; Android keeps a last fix per provider.
        /// </summary>
        public Location GetLastKnownLocation(string provider) => last;

        /// <summary>A GPS fix (speed in m/s), accurate to 5 m, taken now.</summary>
        public void SetLocation(double latitude, double longitude, float speed)
        {
            var fix = new Location(GpsProvider)
            {
                Latitude = latitude,
                Longitude = longitude,
                Speed = speed,
                HasSpeed = true,
                Accuracy = 5,
                HasAccuracy = true,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            lock (listeners)
            {
                last = fix;
                foreach (var (onFix, looper) in listeners.Values)
                    looper.Post(() => onFix(fix));
            }
        }

        internal static LocationManager Current => (LocationManager)Android.App.AndroidHost.Current.GetSystemService(Context.LocationService);

        internal void AddListener(object key, Action<Location> onFix, Looper looper)
        {
            lock (listeners)
                listeners[key] = (onFix, looper ?? Looper.MainLooper);
        }

        internal void RemoveListener(object key)
        {
            lock (listeners)
                listeners.Remove(key);
        }
    }

    public class Address : Java.Lang.Object
    {
        public string CountryCode { get; set; }
    }

    /// <summary>Answers the country of a point from a short table of boxes (smaller countries first); nothing elsewhere.</summary>
    public class Geocoder : Java.Lang.Object
    {
        private static readonly (string Code, double South, double North, double West, double East)[] Countries =
        {
            ("BE", 49.5, 51.5, 2.5, 6.4), ("NL", 50.75, 53.7, 3.2, 7.2), ("CH", 45.8, 47.8, 5.9, 10.5), ("IL", 29.5, 33.3, 34.2, 35.9),
            ("FR", 42.3, 51.1, -4.8, 8.2), ("ES", 36.0, 43.8, -9.3, 3.3), ("IT", 36.6, 47.1, 6.6, 18.5), ("DE", 47.3, 55.1, 5.9, 15.0),
            ("GB", 49.9, 58.7, -8.2, 1.8), ("US", 24.5, 49.4, -124.8, -66.9)
        };

        public Geocoder(Context context)
        {
        }

        /// <summary>
        /// Always true in this stub; on Android it depends on whether the device has a geocoding
        /// backend.
        /// </summary>
        public static bool IsPresent => true;

        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults) =>
            Task.FromResult<IList<Address>>(Countries.Where(c => latitude >= c.South && latitude <= c.North && longitude >= c.West && longitude <= c.East)
                .Take(Math.Min(1, maxResults)).Select(c => new Address { CountryCode = c.Code }).ToList());
    }
}
