// Stand-in for MvvmCross 6.1 (MvvmCross.Navigation), written from this repository's callers.
using System;
using System.Threading.Tasks;
using MvvmCross.Exceptions;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task Navigate<TViewModel>(IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel;

        Task Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel<TParameter>;

        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel<TParameter, TResult>;

        Task<bool> Close(IMvxViewModel viewModel);

        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result);

        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    public interface IMvxNavigationCache
    {
    }

    // Builds the view model through IoC, prepares it, starts Initialize, has the registered IMvxViewDispatcher show it,
    // then waits for Initialize. Close goes to the dispatcher as an MvxClosePresentationHint.
    public class MvxNavigationService : IMvxNavigationService
    {
        /// <summary>
        /// Both arguments are ignored in this stub, while MvvmCross keeps them and creates view
        /// models through the loader; here Construct builds them with Mvx.IoCConstruct instead.
        /// </summary>
        public MvxNavigationService(IMvxNavigationCache navigationCache, IMvxViewModelLoader viewModelLoader)
        {
        }

        private static IMvxViewDispatcher ViewDispatcher => Mvx.Resolve<IMvxViewDispatcher>();

        public virtual Task Navigate<TViewModel>(IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel
        {
            return Show(Construct<TViewModel>(), presentationBundle);
        }

        public virtual Task Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = Construct<TViewModel>();
            viewModel.Prepare(param);
            return Show(viewModel, presentationBundle);
        }

        // Completes with the result given to Close, or with default when the view model's close source is cancelled (view destroyed first).
        public virtual async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var viewModel = Construct<TViewModel>();
            var closed = new TaskCompletionSource<object>();
            viewModel.CloseCompletionSource = closed;
            viewModel.Prepare(param);
            await Show(viewModel, presentationBundle);
            try
            {
                return (TResult)await closed.Task;
            }
            catch (OperationCanceledException)
            {
                return default;
            }
        }

        public virtual Task<bool> Close(IMvxViewModel viewModel)
        {
            return ViewDispatcher.ChangePresentation(new MvxClosePresentationHint(viewModel));
        }

        public virtual async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result)
        {
            var closeCompletionSource = viewModel.CloseCompletionSource;
            viewModel.CloseCompletionSource = null;
            var closed = await Close(viewModel);
            if (closed)
                closeCompletionSource?.TrySetResult(result);
            else
                viewModel.CloseCompletionSource = closeCompletionSource;
            return closed;
        }

        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            return ViewDispatcher.ChangePresentation(hint);
        }

        private static TViewModel Construct<TViewModel>()
        {
            var type = typeof(TViewModel);
            try
            {
                return (TViewModel)Mvx.IoCConstruct(type);
            }
            catch (Exception ex)
            {
                throw new MvxException($"Failed to construct and initialize ViewModel for type {type.FullName}",
                    new MvxException($"Problem creating viewModel of type {type.Name}", ex));
            }
        }

        private static async Task Show(IMvxViewModel viewModel, IMvxBundle presentationBundle)
        {
            var initialize = viewModel.Initialize();
            await ViewDispatcher.ShowViewModel(new MvxViewModelRequest(viewModel.GetType(), presentationBundle?.Data, viewModel));
            await initialize;
        }
    }
}
