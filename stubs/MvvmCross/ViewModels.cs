// Stand-in for MvvmCross 6.1 (MvvmCross.ViewModels), written from this repository's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.Plugin;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            var args = new PropertyChangedEventArgs(whichProperty);
            if (MvxSingleton<IMvxSingletonCache>.Instance?.Settings.AlwaysRaiseInpcOnUserInterfaceThread == true)
                InvokeOnMainThread(() => PropertyChanged?.Invoke(this, args));
            else
                PropertyChanged?.Invoke(this, args);
        }

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        public virtual void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(string.Empty);
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }

    // The view calls ViewAppearing … ViewDestroy on its view model.
    public interface IMvxViewModel
    {
        Task Initialize();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModel<TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual Task Initialize() => Task.CompletedTask;

        public virtual void ViewAppearing()
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDisappearing()
        {
        }

        public virtual void ViewDisappeared()
        {
        }

        public virtual void ViewDestroy(bool viewFinishing = true)
        {
        }
    }

    public interface IMvxApplication
    {
        void LoadPlugins(IMvxPluginManager pluginManager);
        void Initialize();
    }

    // The host calls LoadPlugins, then Initialize.
    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void LoadPlugins(IMvxPluginManager pluginManager)
        {
        }

        public virtual void Initialize()
        {
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
        void ResetStart();
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected readonly IMvxNavigationService NavigationService;
        private int started;

        /// <summary>
        /// The application argument is ignored in this stub, while MvvmCross keeps it in its
        /// Application field.
        /// </summary>
        public MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        public void Start(object hint = null)
        {
            if (Interlocked.Exchange(ref started, 1) == 0)
                NavigateToFirstViewModel(hint);
        }

        public void ResetStart()
        {
            Interlocked.Exchange(ref started, 0);
        }

        protected abstract void NavigateToFirstViewModel(object hint = null);
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public IDictionary<string, string> Data { get; }

        public MvxBundle(IDictionary<string, string> data = null)
        {
            Data = data ?? new Dictionary<string, string>();
        }
    }

    public abstract class MvxPresentationHint
    {
        public MvxBundle Body { get; }

        protected MvxPresentationHint(MvxBundle body)
        {
            Body = body;
        }
    }

    // What MvxNavigationService.Close hands to IMvxViewDispatcher.ChangePresentation: the presenter closes ViewModelToClose.
    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public IMvxViewModel ViewModelToClose { get; }

        /// <summary>
        /// This stub passes null, so Body stays null, whereas MvvmCross gives a close hint an empty
        /// MvxBundle.
        /// </summary>
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
            : base(null)
        {
            ViewModelToClose = viewModelToClose;
        }
    }

    // What MvxNavigationService.Navigate hands to IMvxViewDispatcher.ShowViewModel: the view binds to ViewModelInstance.
    public class MvxViewModelRequest
    {
        public Type ViewModelType { get; }
        public IDictionary<string, string> PresentationValues { get; }
        public IMvxViewModel ViewModelInstance { get; }

        public MvxViewModelRequest(Type viewModelType, IDictionary<string, string> presentationValues, IMvxViewModel viewModelInstance)
        {
            ViewModelType = viewModelType;
            PresentationValues = presentationValues;
            ViewModelInstance = viewModelInstance;
        }
    }

    public interface IMvxViewModelLoader
    {
    }
}
