// Stand-in for Google Play services Maps (Xamarin.GooglePlayServices.Maps): the map keeps what the app sets and draws nothing; its
// camera moves at once; with MyLocationEnabled it follows the host's fixes (LocationManager.SetLocation).
using System;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback : IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    [Register("com/google/android/gms/maps/SupportMapFragment")]
    public class SupportMapFragment : Android.Support.V4.App.Fragment
    {
        private readonly GoogleMap map = new GoogleMap();

        /// <summary>
        /// Returns an empty FrameLayout; the real fragment hosts a map view that draws tiles.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new FrameLayout(Context);

        public void GetMapAsync(IOnMapReadyCallback callback) => Looper.MainLooper.Post(() => callback.OnMapReady(map));
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; }
        public bool CompassEnabled { get; set; }
        public bool ZoomControlsEnabled { get; set; }
        public bool MapToolbarEnabled { get; set; }
        public bool AllGesturesEnabled { get; private set; } = true;

        public void SetAllGesturesEnabled(bool enabled) => AllGesturesEnabled = enabled;
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(CameraPosition position)
        {
            Position = position;
        }

        internal CameraPosition Position { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition);
    }

    public class GoogleMap : Java.Lang.Object
    {
        private bool myLocationEnabled;

        internal GoogleMap()
        {
        }

        public event EventHandler<MyLocationChangeEventArgs> MyLocationChange;
        public event EventHandler<CameraChangeEventArgs> CameraChange;
        public event EventHandler CameraIdle;
        public event EventHandler CameraMove;

        public bool TrafficEnabled { get; set; }

        public UiSettings UiSettings { get; } = new UiSettings();

        public CameraPosition CameraPosition { get; private set; } = CameraPosition.FromLatLngZoom(new LatLng(0, 0), 2);

        public bool MyLocationEnabled
        {
            get => myLocationEnabled;
            set
            {
                myLocationEnabled = value;
                if (value)
                    LocationManager.Current.AddListener(this, fix => MyLocationChange?.Invoke(this, new MyLocationChangeEventArgs(fix)), Looper.MainLooper);
                else
                    LocationManager.Current.RemoveListener(this);
            }
        }

        public void MoveCamera(CameraUpdate update)
        {
            CameraPosition = update.Position;
            CameraMove?.Invoke(this, EventArgs.Empty);
            CameraChange?.Invoke(this, new CameraChangeEventArgs(CameraPosition));
            CameraIdle?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Jumps to the new position at once, raising the same events as MoveCamera. The real map
        /// animates the camera over time.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) => MoveCamera(update);

        public class MyLocationChangeEventArgs : EventArgs
        {
            public MyLocationChangeEventArgs(Android.Locations.Location location)
            {
                Location = location;
            }

            public Android.Locations.Location Location { get; }
        }

        public class CameraChangeEventArgs : EventArgs
        {
            public CameraChangeEventArgs(CameraPosition position)
            {
                Position = position;
            }

            public CameraPosition Position { get; }
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class CameraPosition : Java.Lang.Object
    {
        private CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }
        public float Zoom { get; }

        public static CameraPosition FromLatLngZoom(LatLng target, float zoom) => new CameraPosition(target, zoom);

        public class Builder : Java.Lang.Object
        {
            private LatLng target;
            private float zoom;

            public Builder Target(LatLng location)
            {
                target = location;
                return this;
            }

            public Builder Zoom(float value)
            {
                zoom = value;
                return this;
            }

            public CameraPosition Build() => new CameraPosition(target, zoom);
        }
    }
}
