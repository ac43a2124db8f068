/*
 * Runs MvvmCross setup in two stages and installs global handlers that log unhandled exceptions.
 * CreatePrimary returns the existing singleton or builds one; the constructor registers the error
 * handlers and then runs primary initialization on the calling thread. CreateSecondary runs
 * secondary initialization on a pool thread and completes the static InitTask afterwards.
 * EnsureInitialized and MainApp's splash logic both wait on that task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Core;
using System.Xml.Serialization;
using MvvmCross;
using Valvonix.Services;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Services;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Droid.Lib.Startup
{
    class MvxAndroidSetupSingleton2 : MvxAndroidSetupSingleton
    {
        private readonly Setup setup;

        /// <summary>
        /// Provides a unique <see cref="MvxSetupSingleton"/> per MyApp instance.
        /// </summary>
        /// <param name="applicationContext">The application context to use.</param>
        public static MvxAndroidSetupSingleton2 CreatePrimary(Context applicationContext)
        {
            // An existing MvxSetupSingleton instance is reused, so constructing twice is avoided
            // when CreatePrimary is called again.
            return (MvxAndroidSetupSingleton2)MvxSetupSingleton.Instance ?? new MvxAndroidSetupSingleton2(applicationContext);
        }

        private MvxAndroidSetupSingleton2(Context applicationContext)
        {
            // Handlers are installed before setup begins, so exceptions thrown during primary
            // initialization are already logged.
            this.SetupErrorHandlers();

            this.setup = new Setup();
            this.setup.PlatformInitialize(applicationContext);
            this.setup.InitializePrimary();
        }

        /// <summary>
        /// InitTask is completed only after InitializeSecondary returns. TrySetResult ignores a
        /// second completion.
        /// </summary>
        public void CreateSecondary()
        {
            Vap.Trace($"CreateSecondary");
            ThreadPool.QueueUserWorkItem(state =>
            {
                Vap.Trace($"InitializeSecondary");
                this.setup.InitializeSecondary();
                Vap.Trace($"InitializeSecondary finished");
                InitTask.TrySetResult(true);
            });
        }
        
        /// <summary>
        /// Blocks the calling thread until secondary initialization has completed InitTask.
        /// </summary>
        public override void EnsureInitialized()
        {
            if (!InitTask.Task.IsCompleted)
            {
                InitTask.Task.Wait();
            }

        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                AndroidEnvironment.UnhandledExceptionRaiser -= this.AndroidEnvironment_UnhandledExceptionRaiser;
            }

            base.Dispose(isDisposing);
        }
        /// <summary>
        /// Static so MainApp can chain work on it without a reference to the singleton instance.
        /// </summary>
        public static TaskCompletionSource<bool> InitTask { get; } = new TaskCompletionSource<bool>();

        /// <summary>
        /// Braces are doubled before the text reaches Vap.Error. If that call throws, the raw text
        /// is written to the Android log under the tag mvx instead.
        /// </summary>
        void Error(string error)
        {
            try
            {
                Vap.Error(error.Replace("{", "{{").Replace("}", "}}"));
            }
            catch (Exception)
            {
                Log.Error("mvx", error);
            }
        }

        private void SetupErrorHandlers()
        {
            AndroidEnvironment.UnhandledExceptionRaiser += this.AndroidEnvironment_UnhandledExceptionRaiser;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => {
                Error($"CurrentDomain.UnhandledException from  {s.GetType()}: {(e.ExceptionObject as Exception)?.ToLongString() ?? e.ToString()}");
            };
            // Unobserved task exceptions are logged and then marked observed.
            TaskScheduler.UnobservedTaskException += (s, e) => {
                Error($"TaskScheduler.UnobservedTaskException from {s.GetType()}: {e.Exception.ToLongString()}");
                if (!e.Observed)
                    e.SetObserved();
            };

        }

        /// <summary>
        /// The message varies by which of the sender and the event arguments are present. Whenever
        /// the arguments exist, the exception is marked Handled.
        /// </summary>
        private void AndroidEnvironment_UnhandledExceptionRaiser(object s, RaiseThrowableEventArgs ex)
        {
            string error;
            if (s != null && ex != null)
            {
                error = $"AndroidEnvironment Exception from  {s.GetType()}: {(ex.Exception != null ? ex.Exception.ToLongString() : "")}";
                if (!ex.Handled)
                    ex.Handled = true;
            }
            else if (s == null && ex != null)
            {
                error = $"AndroidEnvironment Exception from unknow: {(ex.Exception != null ? ex.Exception.ToLongString() : "")}";
                if (!ex.Handled)
                    ex.Handled = true;
            }
            else if (s != null)
                error = $"AndroidEnvironment Exception from  {s.GetType()}";
            else
                error = "AndroidEnvironment Exception unknow";
            Error(error);
        }

    }
}
