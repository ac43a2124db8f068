/*
 * Screen where the user enters the SMS code that confirms their phone number. On creation it
 * closes at once when there is nothing to confirm; otherwise it asks the API for a new code if the
 * last one has no expiry or has expired. Each change to Code filters the input, and once six
 * digits are present it sends them for validation, cancelling any validation still running. Errors
 * are reported through ModelState; success marks the phone confirmed in the saved session and
 * closes the screen.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Models.Bindings;
using Jalvarex.Lib.Services;
using Jalvarex.Lib.Resources;
using MvvmCross.Commands;
using Valvonix.MvvmCross.UserInteraction;
using System.Linq;
using Jalvarex.ApiSharedPcl.Responses;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ViewModels.Signup
{
    public class ConfirmSmsCodeViewModel : BaseViewModel
    {
        private readonly ApiClient apiClient;
        private readonly UserSession userSession;
        private readonly IUserInteraction ui;
        public ModelState ModelState { get; }

        private string code;
        /// <summary>
        /// Belongs to the latest validation request and is replaced on each Code change.
        /// </summary>
        private CancellationTokenSource cancel = new CancellationTokenSource();
        public string Code
        {
            get => code;
            set
            {
                // Keeps the first six digits and drops everything else, e.g. " 12-34 5678" becomes
                // "123456". ValidateCode is started but not awaited, so the setter returns before
                // the server answers.
                code = new string(value.Trim().ToCharArray().Where(c => char.IsDigit(c)).Take(6).ToArray());
                ValidateCode(code);
                RaisePropertyChanged("Code");
            }
        }

        public ConfirmSmsCodeViewModel(ApiClient apiClient, IUserInteraction ui, UserSession userSession) : base(true)
        {
            this.apiClient = apiClient;
            this.ui = ui;
            this.userSession = userSession;

            this.ModelState = new ModelState(BackCancel.Token);
            // Re-raises ModelState so that bound error displays refresh after each validation.
            this.ModelState.Validated += (sender, args) => RaisePropertyChanged(() => ModelState);

            // There is nothing to confirm when the phone is already confirmed, there is no
            // subscription, or the subscription has ended.
            if (userSession.User.IsPhoneConfirmed || userSession.User.Subscription == null || userSession.User.Subscription.DateEnd < DateTimeOffset.Now)
                CloseAndRemoveCta();
            else
            {
                if (!userSession.User.DatePhoneValidationExpires.HasValue || userSession.User.DatePhoneValidationExpires.Value < DateTimeOffset.Now)
                    Task.Run(() => ResendSmsCode());
            }
        }

        public ICommand CloseCommand => MakeCommand(async () =>
        {
            await Navigation.Close(this);
        });

        private async Task ResendSmsCode()
        {

            // A failed call that was not cancelled alerts the user and closes the screen; a
            // cancellation through BackCancel ends silently.
            var r = await apiClient.ResendSmsCode(BackCancel.Token);
            if (!r.IsSuccess)
            {
                if (!r.IsCancelled)
                {
                    await ui.Alert(Texts.ApiServer_GenericError);
                    await Navigation.Close(this);
                }
                return;
            }
            if (r.IsAlreadyConfirmed)
            {
                CloseAndRemoveCta();
                return;
            }
            // Stores the new expiry in the saved session, so reopening the screen does not request
            // another code before this one lapses.
            userSession.User.DatePhoneValidationExpires = r.DatePhoneValidationExpires;
            userSession.SaveSession();

        }

        private void CloseAndRemoveCta()
        {
            Navigation.Close(this);
        }

        async Task ValidateCode(string v)
        {
            // Cancelling the previous source stops its request in flight. That request then
            // reports as cancelled or throws TaskCanceledException, and both outcomes are ignored.
            cancel.Cancel();
            var c = cancel = new CancellationTokenSource();
            if (v.Length != 6)
                return;

            try
            {
                var r = await apiClient.ValidateSmsCode(code, c.Token);
                if (!r.IsSuccess)
                {
                    if (!r.IsCancelled)
                    {
                        ModelState.AddModelError("Code", Texts.ApiServer_GenericError);
                        // Clearing Code re-enters the setter, which starts a validation that stops
                        // at the length check.
                        Code = string.Empty;
                    }
                    return;
                }
                if (r.IsCodeExpired)
                {
                    ModelState.AddModelError("Code", Texts.ConfirmSmsCode_Expired);
                    Code = string.Empty;
                    // An expired code also triggers a new SMS in the background.
                    Task.Run(() => ResendSmsCode());
                    return;
                }
                if (!r.IsCodeValid)
                {
                    ModelState.AddModelError("Code", Texts.ConfirmSmsCode_InvalidCode);
                    Code = string.Empty;
                    return;
                }
                userSession.User.IsPhoneConfirmed = true;
                userSession.SaveSession();
                InvokeOnMainThread(() => CloseAndRemoveCta());
            }
            catch (TaskCanceledException) { }
        }

    }
}
