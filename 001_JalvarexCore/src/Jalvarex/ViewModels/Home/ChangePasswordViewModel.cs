/*
 * Runs a change-password form with three fields. Every setter revalidates the whole form inside
 * one ModelState validation group, and ModelState changes re-evaluate whether SaveCommand can run.
 * On first appearance the screen closes if there is no session, or after an alert if the account
 * does not sign in with a password. Saving calls the API behind an activity indicator; on success
 * it alerts and closes, and on failure it attaches the API error to a field.
 */
using System;
using System.Threading;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Models.Bindings;
using Jalvarex.Lib.Services;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Models.Infra;
using MvvmCross.Commands;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.Toolbox.Tools;
using MvvmCross;

namespace Jalvarex.ViewModels.Home
{
	public class ChangePasswordViewModel : BaseViewModel
	{
		private readonly ApiClient apiClient;
		private readonly IUserInteraction ui;
		private readonly ValidationService validationService;
		private readonly UserSession userSession;
		private string currentPassword;
		private string newPassword;
		private string newPassword2;

		public ModelState ModelState { get; }

		public string CurrentPassword
		{
			get => currentPassword;
			set
			{
				SetProperty(ref currentPassword, value);
				ValidateForm();
			}
		}

		public string NewPassword
		{
			get => newPassword;
			set
			{
				SetProperty(ref newPassword, value);
				ValidateForm();
			}
		}

		public string NewPassword2
		{
			get => newPassword2;
			set
			{
				SetProperty(ref newPassword2, value);
				ValidateForm();
			}
		}

		public ChangePasswordViewModel(ApiClient apiClient, IUserInteraction ui, UserSession userSession) : base(true)
		{
			this.apiClient = apiClient;
			this.ui = ui;
			this.userSession = userSession;

			validationService = new ValidationService(BackCancel.Token);
			ModelState = new ModelState(BackCancel.Token);
			// Any ModelState change re-checks whether SaveCommand can run, so the save button
			// follows the validity of the form.
			ModelState.PropertyChanged += (sender, args) =>
			{
				SaveCommand.RaiseCanExecuteChanged();
			};
			// Raising ModelState as a changed property makes the bound error displays refresh
			// after each validation pass.
			ModelState.Validated += (sender, args) =>
			{
				RaisePropertyChanged(nameof(ModelState));
			};
		}

		protected override async void ViewAppearingFirstTime()
		{
			if (userSession == null)
				await Navigation.Close(this);
			else if (userSession.AccessToken.Provider != "password")
			{
				await ui.Alert(Texts.ChangePassword_NotUsingPassword, "", Texts.OK);
				await Navigation.Close(this);
			}
		}

		public IMvxCommand SaveCommand => MakeCommand(async () =>
		{
			// The validity is checked again here in case the command runs without its can-execute
			// check.
			if (!ModelState.IsValid) return;

			using (var dismiss = new CancellationTokenSource())
			{
				ui.ActivityIndicator(dismiss.Token);

				var r = await apiClient.ChangePassword(currentPassword, newPassword, BackCancel.Token);

				// The indicator is dismissed before either branch, so it is already gone when the
				// alert or the field error appears.
				dismiss.Cancel();

				if (r.IsSuccess)
				{
					await ui.Alert(Texts.SignupRecoverPassword_PasswordChanged, "", Texts.OK);
					await Navigation.Close(this);
				}
				else
				{
					// An invalid-credentials error is shown under the current password field; any
					// other API error is shown under the new password field.
					ModelState.AddApiError(r.ErrorCode == ApiErrorCode.SignInUserInvalidCredentials ? nameof(CurrentPassword) : nameof(NewPassword), r);
				}
			}
		}, () => ModelState.IsValid);

		private void ValidateForm()
		{
			// The confirmation field is only checked when the new password is non-blank. For
			// example, new "abc" with confirmation "abd" puts the ValidatePassword result on
			// NewPassword and PasswordsDifferent on NewPassword2.
			using (ModelState.StartValidationGroup())
			{
				if (string.IsNullOrWhiteSpace(currentPassword))
					ModelState.AddModelError(nameof(CurrentPassword), Texts.Form_RequiredField);

				if (string.IsNullOrWhiteSpace(newPassword))
				{
					ModelState.AddModelError(nameof(NewPassword), Texts.Form_RequiredField);
				}
				else
				{
					ModelState.AddModelError(nameof(NewPassword),
						validationService.ValidatePassword(newPassword));

					if (string.IsNullOrWhiteSpace(newPassword2))
						ModelState.AddModelError(nameof(NewPassword2), Texts.Form_RequiredField);
					else if (newPassword2 != newPassword)
						ModelState.AddModelError(nameof(NewPassword2), Texts.Form_PasswordsDifferent);
				}
			}
		}
	}
}
