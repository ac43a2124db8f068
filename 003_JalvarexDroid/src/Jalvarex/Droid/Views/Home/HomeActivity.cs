/*
 * Hosts the home screen: a portrait, single-task activity that combines a Google map, a navigation
 * drawer, a toolbar shown only for content_frame screens, and the content_menu, content_frame and
 * content_screen containers that the sibling fragments are presented into. OnCreate wires the
 * views and defers map setup, OnResume opens the menu once, and OnMapReady then drives the camera
 * and location behaviour. Back presses go through OnBackPressed, which closes the drawer, lets the
 * top fragment veto the pop, or asks the view model before leaving. It also hands out request
 * codes from one shared counter and turns activity-result and permission callbacks into awaitable
 * tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Jalvarex.Droid.Lib;
using Jalvarex.Droid.Lib.Services;
using Jalvarex.Droid.Lib.Startup;
using Jalvarex.Lib.Resources;
using Jalvarex.ViewModels;
using Jalvarex.ViewModels.Home;
using Java.Interop;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using Valvonix;
using Valvonix.Toolbox;
using XamSvg;
using XamSvg.Shared.Cross;

namespace Jalvarex.Droid.Views.Home
{
    [MvxActivityPresentation]
    [Activity(LaunchMode = LaunchMode.SingleTask,
              ScreenOrientation = ScreenOrientation.Portrait,
              Name = "com.pelraria.pelraria.HomeActivity"
    )]
    public class HomeActivity : BaseActivity<HomeViewModel>, INavigationActivity, IOnMapReadyCallback, IActivityWithCallback, IActivityWithPermissionsCallback
    {
        /// <summary>
        /// Assigned in OnCreate; later code checks it for null before use.
        /// </summary>
        public DrawerLayout DrawerLayout { get; private set; }

        /// <summary>
        /// Write-only; fragments set it from OnResume so the shared toolbar shows the current
        /// screen's title. It needs SetSupportActionBar to have run in OnCreate.
        /// </summary>
        public string ToolbarTitle
        {
            set => SupportActionBar.Title = value;
        }

        private AppBarLayout appBarLayout;
        private GoogleMap googleMap;
        /// <summary>
        /// Token for the geolocation-authorization subscription made in OnMapReady; disposed in
        /// OnDestroy.
        /// </summary>
        private IDisposable locationAuthSubscription;
        private Android.Support.V7.Widget.Toolbar toolbar;
        /// <summary>
        /// Lets OnResume navigate to the menu on the first resume only, not on each return to the
        /// activity.
        /// </summary>
        private bool isFirstResume = true;
        /// <summary>
        /// Messenger token that keeps the ChangeRootMessage handler registered; disposing it in
        /// OnDestroy unsubscribes.
        /// </summary>
        private IDisposable changeRootSubscription;

        /// <summary>
        /// Pending activity-result callbacks keyed by request code; added by AddOnRequestResult and
        /// removed either by RemoveOnRequestResult or by the one-shot callback built in
        /// StartActivityForResult.
        /// </summary>
        private readonly IDictionary<int, Action<Result, Intent>> onRequestResultList = new Dictionary<int, Action<Result, Intent>>();
        /// <summary>
        /// Permission-result counterpart of onRequestResultList, filled and emptied the same way.
        /// </summary>
        private readonly IDictionary<int, Action<string[], Permission[]>> onRequestPermissionsResultList = new Dictionary<int, Action<string[], Permission[]>>();

        /// <summary>
        /// One counter feeds both callback maps, so codes never repeat across them: the first
        /// registration gets 13857 and the next 13858, whichever map it goes into.
        /// </summary>
        private int nextFreeRequestCode = 13857;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.home_view);

            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.NavigationIcon = SvgFactory.GetDrawable("res:images.webbrowser.backward", "000000=FFFFFF");
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayShowTitleEnabled(true);
            // The action bar starts hidden; OnFragmentOpened shows it for content_frame screens
            // and OnBackStackChanged hides it again when the back stack empties.
            SupportActionBar.Hide();
            // The navigation icon is routed through OnBackPressed, so toolbar back follows the
            // same drawer, fragment and view-model rules as the hardware back button.
            toolbar.NavigationClick += (object sender, Android.Support.V7.Widget.Toolbar.NavigationClickEventArgs args) => { OnBackPressed(); };


            appBarLayout = FindViewById<AppBarLayout>(Resource.Id.appbarlayout);
            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer);


            // Map setup waits 2 seconds; the continuation runs on the synchronization context
            // captured here, the UI thread, and GetMapAsync later calls OnMapReady on this
            // activity.
            Task.Delay(2000).ContinueWith(t => ((SupportMapFragment)SupportFragmentManager.FindFragmentById(Resource.Id.mapView)).GetMapAsync(this),
                                          TaskScheduler.FromCurrentSynchronizationContext());

            // When the app switches to any root view model other than HomeViewModel, this activity
            // finishes itself.
            changeRootSubscription = Mvx.Resolve<IMvxMessenger>().Subscribe<ChangeRootMessage>(message =>
            {
                if (message.NewRootViewModelType != typeof(HomeViewModel))
                {
                    Finish();
                }
            });

            // Every push or pop updates the drawer, toolbar and app bar state through
            // OnBackStackChanged.
            SupportFragmentManager.BackStackChanged += (object sender, EventArgs args) => { OnBackStackChanged(); };
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Presents MenuViewModel (MenuFragment, into content_menu) once; the flag is cleared
            // first so later resumes skip it.
            if (isFirstResume)
            {
                isFirstResume = false;
                Mvx.Resolve<IMvxNavigationService>().Navigate<MenuViewModel>();
            }
        }


        /// <summary>
        /// The ?. checks tolerate a subscription that was never made, such as the location one when
        /// OnMapReady never ran.
        /// </summary>
        protected override void OnDestroy()
        {
            changeRootSubscription?.Dispose();
            changeRootSubscription = null;

            locationAuthSubscription?.Dispose();
            locationAuthSubscription = null;

            googleMap?.Dispose();

            base.OnDestroy();
        }

        /// <summary>
        /// Export exposes this method to Java under the name preventClicks, so a view's onClick
        /// attribute can target it; the empty body does nothing with the click.
        /// </summary>
        [Export("preventClicks")]
        public void PreventClicks(View view)
        {
        }

        /// <summary>
        /// Called through GetMapAsync once the map is ready. Centers on the last known location if
        /// there is one, follows later location fixes, toggles the my-location layer as
        /// authorization changes, enables the map controls and keeps the scale view in step with
        /// the camera.
        /// </summary>
        public void OnMapReady(GoogleMap map)
        {
            googleMap = map;

            var locationService = Mvx.Resolve<ILocationService>();
            var lastKnownPosition = locationService.LastKnownLocation;
            if (lastKnownPosition != null)
            {
                // The first positioning jumps without animation, so the map opens already at zoom
                // 17.
                MoveCamera(new LatLng(lastKnownPosition.Latitude, lastKnownPosition.Longitude), false);
            }

            // Each my-location fix recenters with the two-step animated move in MoveCamera.
            map.MyLocationChange += (object sender, GoogleMap.MyLocationChangeEventArgs args) =>
            {
                MoveCamera(new LatLng(args.Location.Latitude, args.Location.Longitude));
            };

            locationAuthSubscription = locationService.GeolocAuthorizationChanged.Subscribe(authState =>
            {
                // The handler switches to the main thread before touching any map property.
                Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() =>
                {
                    // Only a true state enables the location dot and button; any other value turns
                    // both off.
                    if (authState == true)
                    {
                        map.MyLocationEnabled = true;
                        map.UiSettings.MyLocationButtonEnabled = true;
                    }
                    else
                    {
                        map.MyLocationEnabled = false;
                        map.UiSettings.MyLocationButtonEnabled = false;
                    }
                }, false);
            }, null, true);

            map.TrafficEnabled = true;
            map.UiSettings.CompassEnabled = true;
            map.UiSettings.ZoomControlsEnabled = true;
            map.UiSettings.MapToolbarEnabled = true;
            map.UiSettings.SetAllGesturesEnabled(true);

            var scaleView = FindViewById<MapScaleView>(Resource.Id.mapView_scaleView);
            // Reads the camera zoom and center latitude for the scale view; latitude is needed
            // because the map's scale varies with it.
            void ScaleViewUpdate()
            {
                var position = googleMap.CameraPosition;
                scaleView.Update(position.Zoom, position.Target.Latitude);
            }

            // Hooked to change, move and idle so the scale tracks both gestures and animations;
            // the direct call below sets it before any camera event arrives.
            map.CameraChange += (object sender, GoogleMap.CameraChangeEventArgs args) => ScaleViewUpdate();
            map.CameraIdle += (sender, args) => ScaleViewUpdate();
            map.CameraMove += (sender, args) => ScaleViewUpdate();

            ScaleViewUpdate();
        }

        /// <summary>
        /// Without animation it jumps straight to newPosition at zoom 17. With animation it first
        /// animates to the current target at zoom 13, then issues a second animation to newPosition
        /// at zoom 17; for a view at zoom 17, that is a request for 17 to 13 at the old center,
        /// then 13 to 17 at the new point.
        /// </summary>
        private void MoveCamera(LatLng newPosition, bool animated = true)
        {
            if (!animated)
            {
                googleMap.MoveCamera(CameraUpdateFactory.NewCameraPosition(CameraPosition.FromLatLngZoom(newPosition, 17)));
            }
            else
            {
                var prevPosition = googleMap.CameraPosition;

                var prevZoom = new CameraPosition.Builder()
                    .Target(prevPosition.Target)
                    .Zoom(13)
                    .Build();

                googleMap.AnimateCamera(CameraUpdateFactory.NewCameraPosition(prevZoom));

                var newZoom = new CameraPosition.Builder()
                    .Target(newPosition)
                    .Zoom(17)
                    .Build();

                googleMap.AnimateCamera(CameraUpdateFactory.NewCameraPosition(newZoom));
            }
        }

        public void OpenDrawer()
        {
            DrawerLayout.OpenDrawer(GravityCompat.Start, true);
        }

        public void CloseDrawer()
        {
            DrawerLayout.CloseDrawers();
        }

        /// <summary>
        /// Invoked when drawer is clicked
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The action bar's home button opens the drawer and consumes the item; every other
                // item goes to the base class.
                case global::Android.Resource.Id.Home:
                    OpenDrawer();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }


        /// <summary>
        /// Handles back in priority order: an open drawer is closed and nothing else happens;
        /// otherwise the top back-stack fragment may veto the pop; with an empty back stack the
        /// view model is consulted while its state is running.
        /// </summary>
        public override void OnBackPressed()
        {
            if (DrawerLayout != null && DrawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                CloseDrawer();
            }
            else
            {
                var fragmentManager = SupportFragmentManager;
                var backStackCount = fragmentManager.BackStackEntryCount;
                if (backStackCount >= 1)
                {
                    // The top entry's Name is used as the fragment tag to find the fragment it
                    // shows.
                    var fragment = SupportFragmentManager.FindFragmentByTag(fragmentManager.GetBackStackEntryAt(backStackCount - 1).Name);
                    // Fragments that are not IBackFragment pop directly; an IBackFragment pops
                    // only if OnBack returns true. MyInfoFragment, for example, returns false and
                    // leaves the decision to its view model.
                    if (!(fragment is IBackFragment backFragment) || backFragment.OnBack())
                    {
                        // Read before the pop: after a content_screen fragment closes, the app bar
                        // is expanded again.
                        var nonStandardBackHandling = fragment.Id == Resource.Id.content_screen;

                        base.OnBackPressed();

                        if (nonStandardBackHandling)
                        {
                            appBarLayout.SetExpanded(true, true);
                        }
                    }
                }
                else
                {
                    if (ViewModel.IsStateRunning)
                    {
                        // OnWillBack decides asynchronously; the default back, which leaves the
                        // activity, runs only if it yields true, back on the UI context.
                        ViewModel.OnWillBack().ContinueWith(t =>
                        {
                            if (t.Result)
                            {
                                base.OnBackPressed();
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else
                    {
                        base.OnBackPressed();
                    }
                }
            }
        }

        /// <summary>
        /// Forwards results whose request code was registered through AddOnRequestResult; any other
        /// code goes only to the base class.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (onRequestResultList.TryGetValue(requestCode, out var action))
            {
                action(resultCode, data);
            }
        }

        /// <summary>
        /// Returns a fresh code from the shared counter; the caller uses it to start the activity
        /// and later to unregister.
        /// </summary>
        int IActivityWithCallback.AddOnRequestResult(Action<Result, Intent> action)
        {
            int nextCode = nextFreeRequestCode++;
            onRequestResultList.Add(nextCode, action);
            return nextCode;
        }

        void IActivityWithCallback.RemoveOnRequestResult(int requestCode)
        {
            onRequestResultList.Remove(requestCode);
        }

        /// <summary>
        /// Wraps StartActivityForResult in a task that completes when OnActivityResult delivers the
        /// matching code.
        /// </summary>
        async Task<Tuple<Result, Intent>> IActivityWithCallback.StartActivityForResult(Intent intent)
        {
            var tcs = new TaskCompletionSource<Tuple<Result, Intent>>();

            // Declared before the lambda so the lambda captures the variable itself; when the
            // result arrives it holds the assigned code, so the callback unregisters itself and
            // runs once.
            int requestCode = 0;
            requestCode = ((IActivityWithCallback)this).AddOnRequestResult((resultCode, resultIntent) =>
            {
                ((IActivityWithCallback)this).RemoveOnRequestResult(requestCode);
                tcs.TrySetResult(new Tuple<Result, Intent>(resultCode, resultIntent));
            });

            StartActivityForResult(intent, requestCode);

            return await tcs.Task;
        }

        /// <summary>
        /// Same as AddOnRequestResult, drawing from the same counter so permission codes never
        /// clash with activity-result codes.
        /// </summary>
        int IActivityWithPermissionsCallback.AddOnRequestPermissionsResult(Action<string[], Permission[]> action)
        {
            int nextCode = nextFreeRequestCode++;
            onRequestPermissionsResultList.Add(nextCode, action);
            return nextCode;
        }

        void IActivityWithPermissionsCallback.RemoveOnRequestPermissionsResult(int requestCode)
        {
            onRequestPermissionsResultList.Remove(requestCode);
        }

        /// <summary>
        /// Dispatches to the callback registered for requestCode; unregistered codes reach only the
        /// base class.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (onRequestPermissionsResultList.TryGetValue(requestCode, out var action))
            {
                action(permissions, grantResults);
            }
        }

        /// <summary>
        /// Uses the same one-shot callback pattern as StartActivityForResult. The request is posted
        /// with RunOnUiThread, and the task yields the permission names and grant results that
        /// Android reports.
        /// </summary>
        async Task<Tuple<string[], Permission[]>> IActivityWithPermissionsCallback.StartRequestPermissions(string[] permissions)
        {
            var tcs = new TaskCompletionSource<Tuple<string[], Permission[]>>();

            int requestCode = 0;
            requestCode = ((IActivityWithPermissionsCallback)this).AddOnRequestPermissionsResult((grantedPermissions, grantResults) =>
            {
                ((IActivityWithPermissionsCallback)this).RemoveOnRequestPermissionsResult(requestCode);
                tcs.TrySetResult(new Tuple<string[], Permission[]>(grantedPermissions, grantResults));
            });

            RunOnUiThread(() => RequestPermissions(permissions, requestCode));

            return await tcs.Task;
        }


        /// <summary>
        /// Runs after every back-stack change. It closes the drawer; when the stack is empty it
        /// undoes OnFragmentOpened (hides the up arrow and toolbar, unlocks the drawer) and hides
        /// the keyboard; whenever the toolbar is visible it expands the app bar again.
        /// </summary>
        private void OnBackStackChanged()
        {
            if (DrawerLayout != null && DrawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                CloseDrawer();
            }

            // Toggle back arrow
            if (SupportFragmentManager.BackStackEntryCount == 0)
            {
                if (SupportActionBar.IsShowing)
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                    SupportActionBar.Hide();
                }
                if (DrawerLayout != null)
                {
                    DrawerLayout.SetDrawerLockMode(DrawerLayout.LockModeUnlocked);
                }

                // Hide keybard
                if (SupportFragmentManager.BackStackEntryCount <= 1)
                {
                    var inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
                    var content = FindViewById(Resource.Id.content_frame);
                    // Hiding the keyboard waits 300 ms on the UI context and uses the window token
                    // of content_frame.
                    Task.Delay(300).ContinueWith(t =>
                    {
                        inputManager.HideSoftInputFromWindow(content.WindowToken, HideSoftInputFlags.None);
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }

            if (SupportActionBar.IsShowing)
            {
                appBarLayout.SetExpanded(true, true);
            }
        }

        /// <summary>
        /// Receives the presentation attribute of a fragment being opened. content_screen fragments
        /// leave the toolbar and drawer as they are; content_frame fragments show the toolbar with
        /// an up arrow and lock the drawer closed until OnBackStackChanged sees an empty stack.
        /// Other containers, such as content_menu, are not handled.
        /// </summary>
        public void OnFragmentOpened(MvxFragmentPresentationAttribute attribute)
        {
            switch (attribute.FragmentContentId)
            {
                case Resource.Id.content_screen:
                    break;
                case Resource.Id.content_frame:
                    if (!SupportActionBar.IsShowing)
                    {
                        SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                        SupportActionBar.Show();
                    }
                    if (DrawerLayout != null)
                    {
                        DrawerLayout.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed);
                    }
                    break;
            }
        }

    }
}
