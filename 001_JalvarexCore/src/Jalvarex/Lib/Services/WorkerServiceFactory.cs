using MvvmCross;

namespace Jalvarex.Lib.Services
{
    /// <summary>
    /// Factory for JalvarexService and WorkerService
    /// </summary>
    public sealed class WorkerServiceFactory
    {
        public WorkerService WorkerService { get; private set; }
        public JalvarexService JalvarexService { get; private set; }

        /// <summary>
        /// Starts a new WorkerService, or returns the one already running
        /// </summary>
        public WorkerService StartService()
        {
            if (WorkerService != null)
            {
                return WorkerService;
            }

            // Both singletons are registered before WorkerService is constructed, so its
            // construction can resolve them from the container.
            Mvx.RegisterSingleton(JalvarexService = Mvx.IoCConstruct<JalvarexService>());
            Mvx.RegisterSingleton(Mvx.IoCConstruct<SafeApiCallerService>()); // one per WorkerService, which disposes it
            return WorkerService = Mvx.IoCConstruct<WorkerService>();
        }

        /// <summary>
        /// Stops any running WorkerService
        /// </summary>
        public void StopService()
        {
            // WorkerService is the running flag. JalvarexService is disposed only when a
            // WorkerService exists, and both are cleared so the next StartService builds fresh
            // ones.
            if (WorkerService != null)
            {
                WorkerService.Dispose();
                WorkerService = null;
                JalvarexService.Dispose();
                JalvarexService = null;
            }
        }

    }

}
