/*
 * Shows a brief run-starting screen that closes itself after 10 seconds, or at once when
 * CloseCommand cancels the timer source.
 */
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace Jalvarex.ViewModels.Home
{
    public class RunStartingViewModel : BaseViewModel
    {
        private readonly CancellationTokenSource cancelWaitClose = new CancellationTokenSource(10000);

        public RunStartingViewModel() : base(true)
        {
        }

        public override Task Initialize()
        {
            var token = CancellationTokenSource
                .CreateLinkedTokenSource(BackCancel.Token, cancelWaitClose.Token)
                .Token;

            // The linked token also fires on back navigation, and closing is skipped in that case.
            token.Register(() =>
            {
                if (!BackCancel.IsCancellationRequested)
                    InvokeOnMainThread(() => Navigation.Close(this));
            });

            return Task.FromResult<object>(null);
        }

        public IMvxCommand CloseCommand => MakeCommand(() => cancelWaitClose.Cancel());
    }
}
