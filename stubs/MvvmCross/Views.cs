// Stand-in for MvvmCross 6.1 (MvvmCross.Views), written from this repository's callers.
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    // The host registers its view dispatcher under this key (and as both main-thread dispatchers); navigation shows and closes through it.
    public interface IMvxViewDispatcher : IMvxMainThreadAsyncDispatcher, IMvxMainThreadDispatcher
    {
        Task<bool> ShowViewModel(MvxViewModelRequest request);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>
    /// Declares no members in this stub, unlike MvvmCross, which declares GetViewType.
    /// </summary>
    public interface IMvxViewFinder
    {
    }
}
