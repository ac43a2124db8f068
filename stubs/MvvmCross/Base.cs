// Stand-in for MvvmCross 6.1 (MvvmCross.Base), written from this repository's callers.
using System;
using System.Threading.Tasks;
using MvvmCross.Core;

namespace MvvmCross.Base
{
    public abstract class MvxSingleton : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }

    // The last constructed instance becomes Instance, until it is disposed.
    public abstract class MvxSingleton<TInterface> : MvxSingleton
        where TInterface : class
    {
        public static TInterface Instance { get; private set; }

        protected MvxSingleton()
        {
            // Here a later instance replaces Instance without complaint, whereas MvvmCross's
            // MvxSingleton constructor throws when Instance is already set.
            Instance = this as TInterface;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && ReferenceEquals(Instance, this))
                Instance = null;
            base.Dispose(isDisposing);
        }
    }

    public interface IMvxSingletonCache
    {
        IMvxSettings Settings { get; }
    }

    public interface IMvxMainThreadAsyncDispatcher
    {
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
        Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true);
    }

    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action, bool maskExceptions = true);
    }

    public abstract class MvxMainThreadDispatchingObject
    {
        // Through the registered main-thread dispatcher; inline when there is none.
        protected void InvokeOnMainThread(Action action)
        {
            var dispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance;
            if (dispatcher != null)
                dispatcher.RequestMainThreadAction(action);
            else
                action();
        }
    }
}
