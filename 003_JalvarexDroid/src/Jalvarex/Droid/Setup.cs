/*
 * Configures MvvmCross startup for the Android app and adds a view dispatcher and a navigation
 * service. Setup replaces framework factories to register platform services, plugins, binding
 * targets, converters and logging in the IoC container. Some registrations are lazy singletons,
 * while others build a fresh instance on every resolve. CreateViewDispatcher creates the presenter
 * once, registers it and hands the same instance to MyMvxAndroidViewDispatcher. That dispatcher
 * marshals Show and ChangePresentation calls onto the Android main thread before the presenter
 * runs. InitializeNavigationService registers its view-model loader and MyNavigationService as
 * singletons so that later resolves get those instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Jalvarex.Droid.Lib.MvxUi;
using Jalvarex.Droid.Lib.MvxUi.Converters;
using Jalvarex.Droid.Lib.MvxUi.TargetBindings;
using Jalvarex.Droid.Lib.Services;
using Jalvarex.Droid.Lib.Services.Ble;
using Jalvarex.Droid.Lib.Startup;
using Jalvarex.Lib;
using Jalvarex.Lib.Models.Contacts;
using Jalvarex.Lib.Services;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Core;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Valvonix.Droid.Lib.MvxUi;
using Valvonix.Lib.Data;
using Valvonix.Mvvmcross.PicturePicker.Droid;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.MvvmCross.UserInteraction.Droid;
using Valvonix.Services;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Mvvmcross;
using Valvonix.Toolbox.Services;
using Valvonix.Toolbox.Tools;
using XamSvg;
using XamSvg.Shared;

namespace Jalvarex.Droid
{
	public class Setup : MvxAndroidSetup<App>
	{
		protected override IMvxAndroidViewPresenter CreateViewPresenter()
		{
			// The presenter's logger comes from the container, so IMvxLog must already be
			// registered when this runs.
			return new MvxEasyFragmentsPresenter(Mvx.Resolve<IMvxLog>()); 
		}

		protected override IMvxAndroidViewsContainer CreateViewsContainer(Context applicationContext)
		{
			var container = base.CreateViewsContainer(applicationContext);
			// The same container object is also exposed as IMvxViewFinder, so view lookups resolve
			// to this instance.
			Mvx.RegisterSingleton<IMvxViewFinder>(container);
			return container;
		}


		protected override IEnumerable<Assembly> AndroidViewAssemblies
		{
			get
			{
				// Appends the support-library and MvvmCross RecyclerView assemblies, so that view
				// types from them named in layout XML can be found.
				return new List<Assembly>(base.AndroidViewAssemblies)
				{
					typeof (NavigationView).Assembly,
					typeof (Toolbar).Assembly,
					typeof (NestedScrollView).Assembly,
					typeof (MvxRecyclerView).Assembly,
					typeof (MvxSwipeRefreshLayout).Assembly,
				};
			}
		}

		public override IEnumerable<Assembly> GetViewModelAssemblies()
		{
			var list = base.GetViewModelAssemblies().ToList();
			// Adds the Droid assembly to the framework's list, so view models declared here are
			// discovered too.
			list.Add(GetType().Assembly);
			return list;
		}

		protected override void InitializePlatformServices()
		{
			base.InitializePlatformServices();

			Mvx.RegisterSingleton<IAzureMobileCenterService>(new AzureMobileCenterService());

			// Both the shared App assembly and this assembly are searched for SVG resources, and
			// this assignment precedes InitSvgLib.
			Config.ResourceAssemblies = new List<Assembly> {typeof(App).Assembly, typeof(Setup).Assembly};
			XamSvg.Setup.InitSvgLib();
		}

		public override void LoadPlugins(IMvxPluginManager pluginManager)
		{
			// PreInitialize and the cache path are set before any registration, ahead of the lazy
			// factories that run on later resolves.
			App.PreInitialize(SetupLog);
			App.CacheFolderPath = ApplicationContext.CacheDir.AbsolutePath;


			// LazyConstructAndRegisterSingleton builds one instance on first resolve and reuses
			// it. RegisterType, as for PicturePicker, builds a new instance on every resolve.
			Mvx.LazyConstructAndRegisterSingleton<IUserInteraction, UserInteraction>();
			Mvx.RegisterType<Valvonix.Mvvmcross.PicturePicker.IPicturePicker, Valvonix.Mvvmcross.PicturePicker.Droid.PicturePicker>();
			Mvx.LazyConstructAndRegisterSingleton<INetworkInfo>(() => new NetworkInfo());

			// The native SQLite bundle is initialised here, before the SQLite platform singleton
			// can be constructed.
			SQLitePCL.Batteries_V2.Init();
			Mvx.LazyConstructAndRegisterSingleton<SQLite.Net.Interop.ISQLitePlatform>(() =>
				new SQLite.Net.Platform.XamarinAndroid.SQLitePlatformAndroid());
			Mvx.LazyConstructAndRegisterSingleton<IPlatformService>(() => new PlatformService());


			Mvx.LazyConstructAndRegisterSingleton<IContactsService>(() => new ContactsService());
			// IoCConstruct lets the container fill FacebookService's constructor dependencies,
			// unlike the services created directly with new.
			Mvx.LazyConstructAndRegisterSingleton<IFacebookService>(() => Mvx.IoCConstruct<FacebookService>());
			Mvx.LazyConstructAndRegisterSingleton<IGoogleService>(() => new GoogleService());
			Mvx.LazyConstructAndRegisterSingleton<IPushService>(() => new PushService());
			Mvx.LazyConstructAndRegisterSingleton<ISoundService>(() => new SoundService());

			Mvx.LazyConstructAndRegisterSingleton<ILocationService>(() => new LocationService(new LocationServiceOptions(),
				Mvx.Resolve<IMvxMessenger>(), Mvx.Resolve<IMvxLog>()));
			Mvx.RegisterType<IHttpClient>(() => new HttpClientWithProxy()); // 2017-06-06: pas de lazy en register type!
			Mvx.LazyConstructAndRegisterSingleton<INotificationService>(() => new NotificationService());
			Mvx.LazyConstructAndRegisterSingleton<IShareService>(() => new ShareService());


			var hardwareInfo = new HardwareInfo();
			// HardwareInfo is created eagerly because the BLE branch below reads IsSimulator
			// immediately.
			Mvx.RegisterSingleton<IHardwareInfo>(hardwareInfo);

			// IBleAdapterManager is registered only on API level 21 and above. On older devices no
			// registration exists, so resolving it fails.
			if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
				Mvx.RegisterType<IBleAdapterManager>(() => Mvx.IoCConstruct<BleAdapterManager>());

			// On a simulator the plain BLE service classes are registered. On a device the
			// Device-prefixed implementations are used. In both branches IBleService is a lazy
			// singleton, while transient and DFU services are new per resolve.
			if (hardwareInfo.IsSimulator)
			{
				Mvx.LazyConstructAndRegisterSingleton<IBleService>(() => new BleService());
				Mvx.RegisterType<IBleTransientService>(() => new BleTransientService());
				Mvx.RegisterType<IBleDfuService>(() => new BleDfuService());
			}
			else
			{
				Mvx.LazyConstructAndRegisterSingleton<IBleService, BleDeviceService>();
				Mvx.RegisterType<IBleTransientService, DeviceBleTransientService>();
				Mvx.RegisterType<IBleDfuService, DeviceBleDfuService>();
			}
		}


		protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
		{
			// The AppCompat target factories are filled before the base set and before the app's
			// own target bindings.
			MvxAppCompatSetupHelper.FillTargetFactories(registry);


			base.FillTargetFactories(registry);
			MenuItemTargetBinding.Register(registry);
			EditorActionTargetBinding.Register(registry);
			AnimatedVisibilityTargetBinding.Register(registry);
			Visibility2TargetBinding.Register(registry);
			TransitionTextTargetBinding.Register(registry);
			ImageBitmapTargetBinding.Register(registry);
		}
		protected override void FillValueConverters(IMvxValueConverterRegistry registry)
		{
			base.FillValueConverters(registry);

			// Each converter registers itself under its own name in the shared registry, after the
			// framework defaults.
			MvxRichStringConverter2.Register(registry);
			RichStringLightConverter2.Register(registry);
			JalvarexLightModeConverter.Register(registry);
			ModelStateErrorToStringConverter.Register(registry);
			DateFormatConverter.Register(registry);
			BoolConverter.Register(registry);
			InvertedBoolConverter.Register(registry);
		}

		protected override void FillBindingNames(IMvxBindingNameRegistry registry)
		{
			base.FillBindingNames(registry);

			// Adds the binding names that MvxImageView2 declares to the defaults.
			MvxImageView2.Register(registry);
		}

		protected override IMvxLogProvider CreateLogProvider()
		{
			return new VapLogProvider();
		}

		/// <summary>
		/// Left empty, so the base implementation for tracking the current top activity does not
		/// run.
		/// </summary>
		protected override void InitializeAndroidCurrentTopActivity()
		{
		}

		protected override IMvxNavigationService InitializeNavigationService(IMvxViewModelLocatorCollection collection)
		{
			base.InitializePlatformServices();
			var viewModelLoader = CreateViewModelLoader(collection);
			// The loader is registered as a singleton so that it is the same instance passed to
			// the navigation service.
			Mvx.RegisterSingleton(viewModelLoader);
			// The navigation cache argument is null. Only the loader is supplied.
			var service = new MyNavigationService(null, viewModelLoader);
			Mvx.RegisterSingleton<IMvxNavigationService>(service);
			return service;
		}

		protected override IMvxViewDispatcher CreateViewDispatcher()
		{
			var presenter = CreateViewPresenter(); // and singleton
			Mvx.RegisterSingleton(presenter);
			// The dispatcher wraps the presenter instance just registered, so both share it.
			return new MyMvxAndroidViewDispatcher(presenter);
		}
	}



	/// <summary>
	/// Implements view dispatching by posting work to Application.SynchronizationContext, which
	/// belongs to the Android main thread.
	/// </summary>
	public class MyMvxAndroidViewDispatcher : MvxSingleton<IMvxMainThreadDispatcher>, IMvxViewDispatcher
	{
		private readonly IMvxAndroidViewPresenter presenter;

		public bool IsOnMainThread
		{
			// The current thread counts as main only when its synchronization context is the
			// application's own.
			get { return Application.SynchronizationContext == SynchronizationContext.Current; }
		}

        public MyMvxAndroidViewDispatcher(IMvxAndroidViewPresenter presenter)
        {
            this.presenter = presenter;
        }

        public async Task<bool> ShowViewModel(MvxViewModelRequest request)
        {
            // maskExceptions is false here, so a presenter failure posted from a background thread
            // faults the awaited task. The method still returns true when it completes.
            await ExecuteOnMainThreadAsync(() => presenter.Show(request), false);
            return true;
        }

        public async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            await ExecuteOnMainThreadAsync(() => presenter.ChangePresentation(hint), false);
            return true;
        }

        /// <summary>
        /// maskExceptions is ignored. On the main thread the action runs inline and any exception
        /// reaches the caller. From other threads the action is posted, its exceptions are only
        /// logged, and the method returns true without waiting.
        /// </summary>
        public bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            if (IsOnMainThread)
            {
                action();
            }
            else
            {
                Application.SynchronizationContext.Post(ignored =>
                {
                    try
                    {
                        action();
                    }
                    catch(Exception ex)
                    {
                        Vap.Error(ex.ToLongString());
                    }
                }, null);
            }

            return true;
        }

        public async Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            if (IsOnMainThread)
            {
                action();
            }
            else
            {
                // The completion source lets the caller await the posted action.
                var tcs = new TaskCompletionSource<object>();
                Application.SynchronizationContext.Post(ignored =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Vap.Error(ex.ToLongString());
                        if (!maskExceptions)
                            tcs.TrySetException(ex);
                    }
                    finally
                    {
                        tcs.TrySetResult(null);
                    }
                }, null);
                await tcs.Task;
            }
        }

        public async Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true)
        {
            if (IsOnMainThread)
            {
                // On the main thread the action is awaited directly, and exceptions propagate
                // whatever maskExceptions is.
                await action();
            }
            else
            {
                var tcs = new TaskCompletionSource<object>();
                // The posted delegate is async, so the completion source is set only after the
                // returned task finishes, not when the first await yields.
                Application.SynchronizationContext.Post(async ignored =>
                {
                    try
                    {
                        await action();
                    }
                    catch (Exception ex)
                    {
                        Vap.Error(ex.ToLongString());
                        if (!maskExceptions)
                            tcs.TrySetException(ex);
                    }
                    finally
                    {
                        tcs.TrySetResult(null);
                    }
                }, null);
                await tcs.Task;
            }
        }
    }

    public class MyNavigationService : MvxNavigationService
    {
        /// <summary>
        /// Adds no behaviour. It forwards both arguments to MvxNavigationService.
        /// </summary>
        public MyNavigationService(IMvxNavigationCache navigationCache, IMvxViewModelLoader viewModelLoader) : base(navigationCache, viewModelLoader)
        {

        }
    }
}
