/*
 * Sets up the app's services in the MvvmCross container and chooses the first screen.
 * PreInitialize hooks global handlers for unobserved task exceptions and unhandled exceptions,
 * registers the IBestLogger that the ApiClient factory later resolves, and sets the culture used
 * for localized texts. LoadPlugins registers the messenger and fills in the cache folder.
 * Initialize restores the user session and registers the data store factory, session, API client,
 * logging, worker and authentication services, mostly as lazy singletons. MyAppStart then asks
 * AuthenticatedService, which reads the session's access token, whether to open the home view
 * model or the sign-in view model.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using Jalvarex.ViewModels.Home;
using Jalvarex.ViewModels.Signup;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Valvonix.Lib.Data;
using Valvonix.Lib.Services;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.Services;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Data;
using Valvonix.Toolbox.Mvvmcross.Tools;
using Valvonix.Toolbox.Services;
using Valvonix.Toolbox.Tools;

namespace Jalvarex
{
    public class App : MvxApplication
    {
        /// <summary>
        /// Shared static path: LoadPlugins gives it a default, and the image cache factory builds
        /// its images subfolder from it.
        /// </summary>
        private static string _CacheFolderPath;
        public static string CacheFolderPath
        {
            get
            {
                return _CacheFolderPath;
            }

            set
            {
                _CacheFolderPath = value;
            }
        }



        /// <summary>
        /// Holds the subscription created in the IRemoteLogService factory below.
        /// </summary>
        IDisposable remoteLogServiceUserSessionSubscription;


        public override void Initialize()
        {
            // Built by the container so its dependencies are injected. It is shared by the data
            // store factory, the push registration task and the remote-log subscription.
            var userSession = Mvx.IoCConstruct<UserSession>();
            var dsFactory = new DataStoreFactory(userSession, Mvx.Resolve<IPlatformService>());
            Mvx.RegisterSingleton<IDataStoreFactory>(dsFactory);

            // On first resolve this opens a data store named after ImageCacheService, initializes
            // its database and caches images under CacheFolderPath/images, so that path must be
            // set before the first resolve.
            Mvx.LazyConstructAndRegisterSingleton<IImageCacheService>(() =>
            {
                var dataStore = dsFactory.CreateDataStore(nameof(ImageCacheService));
                var context = new ImageCacheDbContext(dataStore);
                DbContextBase<ImageCacheDbContext>.InitDb(context);
                return new ImageCacheService(Mvx.Resolve<IHttpClient>(), context, Path.Combine(CacheFolderPath, "images"), Mvx.Resolve<IMvxLog>());
            });

            // The session is restored before it is registered, so any service resolving
            // UserSession or IUserSession sees the saved user and token.
            userSession.RestoreSession();
            Mvx.RegisterSingleton(userSession);
            Mvx.RegisterSingleton<IUserSession>(userSession);
            // The API base address comes from the JALVAREX_API_URL environment variable, with a
            // built-in default when the variable is unset.
            Mvx.LazyConstructAndRegisterSingleton<ApiClient>(() => new ApiClient(Mvx.Resolve<UserSession>(), Mvx.Resolve<IHardwareInfo>(), Environment.GetEnvironmentVariable("JALVAREX_API_URL") ?? "https://api.helmetservice.example/", null, Mvx.Resolve<IBestLogger>()));

            Mvx.LazyConstructAndRegisterSingleton<IRemoteLogService>(() =>
            {
                var service = Mvx.IoCConstruct<RemoteLogService>();
                // Remote logging is on only while connected and while the current user's email
                // starts with a fixed test prefix; a null user or email leaves it off.
                this.remoteLogServiceUserSessionSubscription = userSession.UserConnection.Subscribe(isConnected => service.IsLogging = isConnected && userSession.User?.Email?.StartsWith("testcosmo") == true);
                return service;
            });

            Mvx.LazyConstructAndRegisterSingleton<WorkerServiceFactory>(Mvx.IoCConstruct<WorkerServiceFactory>);
            Mvx.LazyConstructAndRegisterSingleton<IAuthenticatedService, AuthenticatedService>();

            // Property-changed notifications are raised on the thread that changes the property
            // instead of being marshalled to the UI thread.
            MvvmCross.Base.MvxSingleton<IMvxSingletonCache>.Instance.Settings.AlwaysRaiseInpcOnUserInterfaceThread = false;
            Mvx.LazyConstructAndRegisterSingleton<IMvxAppStart, MyAppStart>();



            //init push notifications for devices opening app directly from push with cold start
            Task.Run(async () =>
            {
                // Runs in the background so Initialize returns at once. It clears notifications,
                // waits four seconds, then registers for push on the main thread.
                Mvx.Resolve<INotificationService>().ClearNotifications();
                await Task.Delay(4000);
                await Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(async () => await userSession.RegisterPush());
            });
        }

        public override void LoadPlugins(IMvxPluginManager pluginManager)
        {
            Mvx.LazyConstructAndRegisterSingleton<IMvxMessenger>(() => new MvxMessengerHub());
            // Keeps a path that a platform project has already set; otherwise it uses the internet
            // cache folder, creating it if needed.
            CacheFolderPath = CacheFolderPath ?? Environment.GetFolderPath(Environment.SpecialFolder.InternetCache, Environment.SpecialFolderOption.Create);
        }

        public static void PreInitialize(IMvxLog log)
        {
            // Logs as an error, and falls back to the console if the logger itself throws.
            void WriteLogMessage(string message)
            {
                try
                {
                    log.Error(message);
                }
                catch
                {
                    Console.WriteLine(message);
                }
            }

            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                // Logs the aggregate, then each inner exception numbered from 1 ("#1", "#2", …),
                // and marks the exception observed.
                WriteLogMessage($"UnobservedTaskException from {s.GetType()}: {e.Exception.ToLongString(true)}");
                int c = 1;
                foreach (var x in e.Exception.InnerExceptions)
                    WriteLogMessage($"UnobservedTaskException innerException #{c++} {x.ToLongString(true)}");

                if (!e.Observed)
                    e.SetObserved();
            };

            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                string line;

                // For MvvmCross view-model construction failures, the text keeps the messages of
                // the outer one or two wrapping exceptions, followed by the full text of the next
                // inner one. Other exceptions are written in full, and non-Exception objects via
                // ToString.
                if (e.ExceptionObject is Exception ex)
                {
                    if (ex is MvvmCross.Exceptions.MvxException mvxex && ex.Message.StartsWith("Failed to construct and initialize ViewModel for type"))
                    {
                        line = ex.Message + "\n";
                        if (ex.InnerException is MvvmCross.Exceptions.MvxException mvxInner &&
                            ex.InnerException.Message.StartsWith("Problem creating viewModel of type"))
                        {
                            line += ex.InnerException.Message + "\n";
                            if (ex.InnerException.InnerException is MvvmCross.Exceptions.MvxIoCResolveException mvxResolve)
                                line += ex.InnerException.InnerException.ToLongString(true);
                            else
                                line += ex.InnerException.InnerException?.ToLongString(true);
                        }
                        else
                            line += ex.InnerException?.ToLongString(true);
                    }
                    else
                        line = ex.ToLongString(true);
                }
                else
                    line = e.ToString();

                WriteLogMessage($"UnhandledException from {s.GetType()}: {line}");
            };

            // Registered here so the ApiClient factory in Initialize can resolve IBestLogger.
            Mvx.LazyConstructAndRegisterSingleton<IBestLogger>(Mvx.IoCConstruct<BestLogger>);
            // The two traces show a localized text before and after Texts.Culture is set to the
            // current culture.
            log.Trace($"before culture:{CultureInfo.CurrentCulture.Name} texts.cancel:{Texts.Home_PauseTrip}" );
            Texts.Culture = CultureInfo.CurrentCulture;
            log.Trace($"after culture:{CultureInfo.CurrentCulture.Name} texts.cancel:{Texts.Home_PauseTrip}");
        }

    }



    /// <summary>
    /// Chooses the root view model from the authentication state at start-up.
    /// </summary>
    public class MyAppStart : MvxAppStart
    {
        readonly IAuthenticatedService authenticatedService;

        public MyAppStart(IMvxApplication application, IMvxNavigationService navigationService, IAuthenticatedService authenticatedService)
            : base(application, navigationService)
        {
            this.authenticatedService = authenticatedService;
        }

        /// <summary>
        /// Because this is async void, a navigation failure is caught and logged here instead of
        /// reaching the caller.
        /// </summary>
        protected override async void NavigateToFirstViewModel(object hint = null)
        {
            try
            {
                if (authenticatedService.IsAuthenticated)
                    await NavigationService.Navigate<HomeViewModel>();
                else
                    await NavigationService.Navigate<SignInViewModel>();
            }
            catch (Exception ex)
            {
                Vap.Error($"Failed to navigate to root viewmodel. IsAuthenticated:{authenticatedService?.IsAuthenticated}: {ex.ToLongString()}");
            }

        }
    }



    internal sealed class AuthenticatedService : IAuthenticatedService
    {
        private readonly UserSession userSession;

        /// <summary>
        /// Authenticated means the session holds an access token that is not null, empty or
        /// whitespace; a null token object counts as signed out.
        /// </summary>
        public bool IsAuthenticated => !string.IsNullOrWhiteSpace(userSession.AccessToken?.Token);

        public AuthenticatedService(UserSession userSession)
        {
            this.userSession = userSession;
        }

        /// <summary>
        /// Only the sign-in view model counts as the anonymous root, and only the home view model
        /// as the authenticated root.
        /// </summary>
        public bool IsRootAnonymous(Type requestViewModelType)
        {
            return requestViewModelType == typeof(SignInViewModel);
        }

        public bool IsRootAuthenticated(Type requestViewModelType)
        {
            return requestViewModelType == typeof(HomeViewModel);
        }
    }
}
