using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Jalvarex.ApiSharedPcl.Entities;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Services;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Valvonix.Lib.Data;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Services;
using Xunit;

namespace Jalvarex.Tests
{
    // Tests that fill the static MvvmCross IoC run one at a time.
    [CollectionDefinition("Mvx", DisableParallelization = true)]
    public class MvxCollection
    {
    }

    // The app as App.Initialize registers it, on the given API, with fakes for the platform: a view dispatcher that records
    // the view models shown, dialogs that answer OK, a library and database folder of its own (pass the folder again to
    // restart the app), a network that never changes and a location that is never authorised.
    public sealed class TestApp : IMvxViewDispatcher, IUserInteraction, IHardwareInfo, IMvxLog, IPlatformService, INetworkInfo, ILocationService, IDisposable
    {
        private readonly string folder;

        public TestApp(string apiUrl, string folder = null)
        {
            this.folder = folder ?? Directory.CreateTempSubdirectory("jalvarex").FullName;
            SQLitePCL.Batteries_V2.Init();
            Mvx.RegisterSingleton<IMvxLog>(this);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(this);
            Mvx.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(this);
            Mvx.RegisterSingleton<IUserInteraction>(this);
            Mvx.RegisterSingleton<IHardwareInfo>(this);
            Mvx.RegisterSingleton<ILocationService>(this);
            Mvx.RegisterSingleton<INetworkInfo>(this);
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(null, null));
            Session = Mvx.IoCConstruct<UserSession>();
            Mvx.RegisterSingleton<IDataStoreFactory>(new DataStoreFactory(Session, this));
            Session.RestoreSession();
            Mvx.RegisterSingleton(Session);
            Mvx.RegisterSingleton<IUserSession>(Session);
            Api = new ApiClient(Session, this, apiUrl, null, null);
            Mvx.RegisterSingleton(Api);
            Mvx.RegisterSingleton(new WorkerServiceFactory());
        }

        public UserSession Session { get; }
        public ApiClient Api { get; }
        public string Folder => folder;
        public List<IMvxViewModel> Shown { get; } = new List<IMvxViewModel>();
        public List<string> Alerts { get; } = new List<string>();

        public void Dispose() => Directory.Delete(folder, true);

        public Task<bool> ShowViewModel(MvxViewModelRequest request)
        {
            Shown.Add(request.ViewModelInstance);
            return Task.FromResult(true);
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => Task.FromResult(true);

        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            action();
            return Task.CompletedTask;
        }

        public Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true) => action();

        public bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            action();
            return true;
        }

        public bool IsOnMainThread => true;

        public Task Alert(string message, string title = "", string okButton = "OK")
        {
            Alerts.Add(message);
            return Task.CompletedTask;
        }

        public Task<bool> Confirm(string message, string title, string okButton, string cancelButton, CancellationToken dismiss = default) => Task.FromResult(true);

        public Task<string> Input(string message, string defaultValue, string placeholder, string title, string okButton, string cancelButton) => Task.FromResult(defaultValue);

        public Task<int> Menu(CancellationToken dismiss = default, bool userCanDismiss = true, string title = null, string cancelButton = null, string destructiveButton = null, params string[] buttons) => Task.FromResult(0);

        public void ActivityIndicator(CancellationToken dismiss, int delaySeconds = 0)
        {
        }

        public IWaitIndicator WaitIndicator(CancellationToken dismiss, string message, string title = null, int delaySeconds = 0) => null;

        public string DeviceId => "test-device";
        public string Manufacturer => "test";
        public string Model => "test";
        public string OperatingSystem => "test";
        public string OperatingSystemVersion => "1";
        public string AppVersion => "1.0";
        public string AppBuildVersion => "1";

        public void OpenStoreOnAppUpdate()
        {
        }

        public string GetLibraryFolder() => folder;

        public void Dial(string phoneNumber)
        {
        }

        public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters) => true;

        public bool IsLogLevelEnabled(MvxLogLevel logLevel) => false;

        public string GetOrCreateDatabase(string dbPathName) => dbPathName;

        public string GetDatabaseFolder() => folder;

        public IObservable<InternetReachability> WhenStatusChanged() => new Observable<InternetReachability>(publish => () => { }, false);

        public IObservable<ApplicationState> WhenStateChanged() => new Observable<ApplicationState>(publish => () => { }, false);

        public bool? IsGeolocAuthorized => false;

        public Task<bool?> AskGeolocAuthorization() => Task.FromResult<bool?>(false);

        public Observable<bool?> GeolocAuthorizationChanged { get; } = new Observable<bool?>(publish => () => { }, false);

        public void ShowAppSettings()
        {
        }

        public Observable<IList<GeoPosition>> LocationChanged { get; } = new Observable<IList<GeoPosition>>(publish => () => { }, false);

        public GeoPosition LastKnownLocation => null;

        public Task<string> GetCountryCode(GeoPosition position) => Task.FromResult<string>(null);
    }
}
