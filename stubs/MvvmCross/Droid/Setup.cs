// Stand-in for MvvmCross 6.1's setup (MvvmCross.Core, MvvmCross.Platforms.Android.Core), written from this repository's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Core;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Core
{
    /// <summary>
    /// Starts the framework in two phases.
    /// InitializePrimary (main thread): the log provider (IMvxLogProvider, IMvxLog, SetupLog), the platform services, the
    /// settings, the view dispatcher (as IMvxViewDispatcher and as both main-thread dispatchers).
    /// InitializeSecondary (any thread): LoadPlugins, the application (IMvxApplication), the navigation service, the
    /// application's LoadPlugins and Initialize, then InitializeLastChance (on Android: views container, bindings).
    /// </summary>
    public abstract class MvxSetup
    {
        internal static Assembly[] RegisteredViewAssemblies = new Assembly[0];

        protected IMvxLog SetupLog { get; private set; }

        public virtual void InitializePrimary()
        {
            var logProvider = CreateLogProvider();
            if (logProvider != null)
            {
                Mvx.RegisterSingleton(logProvider);
                Mvx.RegisterSingleton(logProvider.GetLogFor("Mvx"));
                SetupLog = logProvider.GetLogFor(GetType());
            }
            InitializePlatformServices();
            if (MvxSingleton<IMvxSingletonCache>.Instance == null)
                new MvxSingletonCache();
            var dispatcher = CreateViewDispatcher();
            Mvx.RegisterSingleton(dispatcher);
            Mvx.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(dispatcher);
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);
        }

        public virtual void InitializeSecondary()
        {
            var pluginManager = new PluginManager();
            LoadPlugins(pluginManager);
            var application = CreateApp();
            Mvx.RegisterSingleton(application);
            InitializeNavigationService(application as IMvxViewModelLocatorCollection);
            application.LoadPlugins(pluginManager);
            application.Initialize();
            InitializeLastChance();
        }

        /// <summary>
        /// Loads no plugins in this stub, unlike MvvmCross, whose setup loads the plugins it finds
        /// in the app's assemblies through the plugin manager.
        /// </summary>
        public virtual void LoadPlugins(IMvxPluginManager pluginManager)
        {
        }

        public virtual IEnumerable<Assembly> GetViewModelAssemblies() => new[] { GetType().Assembly };

        protected virtual void InitializePlatformServices()
        {
        }

        /// <summary>
        /// Returns null in this stub, so nothing is registered and SetupLog stays null; MvvmCross
        /// never returns null here and uses a null log provider when none is chosen.
        /// </summary>
        protected virtual IMvxLogProvider CreateLogProvider() => null;

        protected virtual IMvxNavigationService InitializeNavigationService(IMvxViewModelLocatorCollection collection)
        {
            var viewModelLoader = CreateViewModelLoader(collection);
            Mvx.RegisterSingleton(viewModelLoader);
            var service = new MvxNavigationService(null, viewModelLoader);
            Mvx.RegisterSingleton<IMvxNavigationService>(service);
            return service;
        }

        protected virtual IMvxViewModelLoader CreateViewModelLoader(IMvxViewModelLocatorCollection collection) => new ViewModelLoader();

        protected abstract IMvxViewDispatcher CreateViewDispatcher();

        protected abstract IMvxApplication CreateApp();

        protected virtual void InitializeLastChance()
        {
        }

        private sealed class PluginManager : IMvxPluginManager
        {
        }

        // The navigation service builds view models itself (IoCConstruct); views built without one load theirs the same way.
        private sealed class ViewModelLoader : IMvxViewModelLoader
        {
        }
    }

    public abstract class MvxSetupSingleton : MvxSingleton<MvxSetupSingleton>
    {
        /// <summary>
        /// Does nothing in this stub, unlike MvvmCross, where it runs the registered setup's
        /// InitializePrimary and InitializeSecondary once.
        /// </summary>
        public virtual void EnsureInitialized()
        {
        }
    }

    public static class MvxSetupExtensions
    {
        /// <summary>Names the app's setup; the assemblies given are searched for views too.</summary>
        public static void RegisterSetupType<TMvxSetup>(this object platformApplication, params Assembly[] assemblies)
            where TMvxSetup : MvxSetup, new()
        {
            // TMvxSetup and platformApplication are ignored in this stub; MvvmCross records the
            // setup type so that the setup singleton can create it.
            MvxSetup.RegisteredViewAssemblies = assemblies;
        }
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    public interface IMvxAndroidActivityLifetimeListener
    {
        event EventHandler<MvxActivityEventArgs> ActivityChanged;
    }

    public class MvxAndroidSetupSingleton : MvxSetupSingleton
    {
    }

    /// <summary>
    /// The Android steps of the setup: the activity lifetime listener and current top activity (platform services), the
    /// presenter, the views container and the binding registries (value converters, target factories, binding names),
    /// registered last (InitializeLastChance) as IMvxAndroidViewsContainer, IMvxValueConverterRegistry,
    /// IMvxTargetBindingFactoryRegistry and IMvxBindingNameRegistry.
    /// </summary>
    public abstract class MvxAndroidSetup : MvxSetup
    {
        public Context ApplicationContext { get; private set; }

        /// <summary>Where the view classes are.</summary>
        protected virtual IEnumerable<Assembly> AndroidViewAssemblies => new[] { GetType().Assembly };

        public void PlatformInitialize(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        // The listener is made once (Setup calls this a second time).
        protected override void InitializePlatformServices()
        {
            if (!Mvx.TryResolve<IMvxAndroidActivityLifetimeListener>(out _))
            {
                var monitor = new MvxAndroidLifetimeMonitor();
                ((Application)ApplicationContext).RegisterActivityLifecycleCallbacks(monitor);
                Mvx.RegisterSingleton<IMvxAndroidActivityLifetimeListener>(monitor);
            }
            InitializeAndroidCurrentTopActivity();
        }

        protected virtual void InitializeAndroidCurrentTopActivity()
        {
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>((MvxAndroidLifetimeMonitor)Mvx.Resolve<IMvxAndroidActivityLifetimeListener>());
        }

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAppCompatViewPresenter(AndroidViewAssemblies);

        protected virtual IMvxAndroidViewsContainer CreateViewsContainer(Context applicationContext) =>
            new MvxAndroidViewsContainer(AppAssemblies().Concat(RegisteredViewAssemblies));

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }

        /// <summary>Each converter class of the app's assemblies, named as the class without "ValueConverter" or "Converter".</summary>
        protected virtual void FillValueConverters(IMvxValueConverterRegistry registry)
        {
            var converters = AppAssemblies().SelectMany(a => a.GetExportedTypes())
                .Where(t => typeof(IMvxValueConverter).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null);
            foreach (var type in converters)
            {
                var name = type.Name.EndsWith("ValueConverter") ? type.Name.Substring(0, type.Name.Length - 14)
                    : type.Name.EndsWith("Converter") ? type.Name.Substring(0, type.Name.Length - 9) : type.Name;
                registry.AddOrOverwrite(name, (IMvxValueConverter)Activator.CreateInstance(type));
            }
        }

        protected virtual void FillBindingNames(IMvxBindingNameRegistry registry)
        {
        }

        protected override void InitializeLastChance()
        {
            Mvx.RegisterSingleton(CreateViewsContainer(ApplicationContext));
            var converters = new MvxValueConverterRegistry();
            FillValueConverters(converters);
            Mvx.RegisterSingleton<IMvxValueConverterRegistry>(converters);
            var targetFactories = new MvxTargetBindingFactoryRegistry();
            FillTargetFactories(targetFactories);
            Mvx.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(targetFactories);
            var bindingNames = new MvxBindingNameRegistry();
            FillBindingNames(bindingNames);
            Mvx.RegisterSingleton<IMvxBindingNameRegistry>(bindingNames);
        }

        private IEnumerable<Assembly> AppAssemblies() => AndroidViewAssemblies.Concat(GetViewModelAssemblies()).Distinct();
    }

    public abstract class MvxAndroidSetup<TApplication> : MvxAndroidSetup
        where TApplication : class, IMvxApplication, new()
    {
        public override IEnumerable<Assembly> GetViewModelAssemblies() => new[] { typeof(TApplication).Assembly };

        protected override IMvxApplication CreateApp() => Mvx.IoCConstruct<TApplication>();
    }
}

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModelLocatorCollection
    {
    }

    // Named by LinkerPleaseInclude only: the views container finds each view model's view.
    public class MvxViewModelViewTypeFinder
    {
        public MvxViewModelViewTypeFinder(object viewModelByNameLookup, object nameMapping)
        {
        }
    }
}

namespace MvvmCross.IoC
{
    // Named by LinkerPleaseInclude only.
    public class MvxPropertyInjector
    {
    }
}
