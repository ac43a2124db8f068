// Stand-in for MvvmCross 6.1 (MvvmCross.Core), written from this repository's callers.
using MvvmCross.Base;

namespace MvvmCross.Core
{
    public interface IMvxSettings
    {
        bool AlwaysRaiseInpcOnUserInterfaceThread { get; set; }
    }

    public class MvxSettings : IMvxSettings
    {
        public bool AlwaysRaiseInpcOnUserInterfaceThread { get; set; } = true;
    }

    // The host creates one before App.Initialize (which writes Settings); it becomes MvxSingleton<IMvxSingletonCache>.Instance.
    public class MvxSingletonCache : MvxSingleton<IMvxSingletonCache>, IMvxSingletonCache
    {
        public IMvxSettings Settings { get; } = new MvxSettings();
    }
}
