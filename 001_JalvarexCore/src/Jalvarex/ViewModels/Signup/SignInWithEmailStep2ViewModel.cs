/*
 * Handles the second step of email sign-in. The email comes from the navigation parameter, the
 * user types a password, and NextCommand signs in or attaches the API error to the password field.
 * Each password change runs ValidateForm again, and the ModelState events then re-check
 * NextCommand and refresh the ModelState binding. ForgotPasswordCommand asks for confirmation and
 * then requests a reset for the same email.
 */
using System;
using System.Threading.Tasks;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Models.Bindings;
using Jalvarex.Lib.Services;
using Jalvarex.Lib.Resources;
using Jalvarex.ViewModels.Home;
using MvvmCross.Commands;

namespace Jalvarex.ViewModels.Signup
{
	public class SignInWithEmailStep2ViewModelParams
	{
		public string Email { get; set; }
	}
	
	public class SignInWithEmailStep2ViewModel : BaseViewModel<SignInWithEmailStep2ViewModelParams>
	{
		private readonly ApiClient apiClient;
		private readonly UserSession userSession;
		private readonly Valvonix.MvvmCross.UserInteraction.IUserInteraction ui;
		private readonly ValidationService validationService;
		private string email;
		private string password;

		public ModelState ModelState { get; }

		public string Password
		{
			get => password;
			set
			{
				SetProperty(ref password, value);
				ValidateForm();
			}
		}

		public SignInWithEmailStep2ViewModel(
			ApiClient apiClient,
			Valvonix.MvvmCross.UserInteraction.IUserInteraction ui,
			UserSession userSession)
		{
			this.apiClient = apiClient;
			this.ui = ui;
			this.userSession = userSession;
			validationService = new ValidationService(BackCancel.Token);
			
			this.ModelState = new ModelState(BackCancel.Token);
			// NextCommand is enabled only while ModelState.IsValid, so every ModelState change has
			// to re-query it.
			this.ModelState.PropertyChanged += (sender, args) =>
			{
				NextCommand.RaiseCanExecuteChanged();
			};
			this.ModelState.Validated += (sender, args) =>
			{
				this.RaisePropertyChanged(nameof(this.ModelState));
			};
		}

		public override Task Initialize()
		{
			email = Parameter.Email;
			// Validating while the password is still empty puts the required-field error in place
			// before the user types anything.
			ValidateForm();
			return Task.FromResult(false);
		}

		public IMvxCommand ForgotPasswordCommand => MakeCommand(async () =>
		{
			var confirm = await ui.Confirm(Texts.SignInWithEmail_ResetPasswordConfirm, "", Texts.OK, Texts.Cancel);
			if (confirm)
			{
				var dismiss = new System.Threading.CancellationTokenSource();
				ui.ActivityIndicator(dismiss.Token);
				var result = await apiClient.ResetPassword(email, BackCancel.Token);
				// The indicator is dismissed before either alert is shown.
				dismiss.Cancel();
				if (result.IsSuccess)
				{
					await ui.Alert(Texts.SignInWithEmail_ResetPasswordDone, "", Texts.OK);
				}
				else
				{
					await ui.Alert(Texts.ApiServer_GenericError, "", Texts.OK);
				}
			}
		});

		public IMvxCommand NextCommand => MakeCommand(async () =>
			{
				var dismiss = new System.Threading.CancellationTokenSource();
				ui.ActivityIndicator(dismiss.Token);
				var result = await apiClient.SignInWithPassword(email, password, BackCancel.Token);
				dismiss.Cancel();
				if (result.IsSuccess)
				{
					await Navigation.Navigate<HomeViewModel>();
				}
				else
				{
					// A failed sign-in is reported against the password field, because this screen
					// does not edit the email.
					ModelState.AddApiError(nameof(Password), result);
				}
			},
			() => ModelState.IsValid);

		private void ValidateForm()
		{
			using (ModelState.StartValidationGroup())
			{
				// A blank password gets only the global required error and skips ValidatePassword.
				// The using block still closes the validation group on this return.
				if (string.IsNullOrWhiteSpace(password))
				{
					this.ModelState.AddModelError(ModelState.GlobalError, Texts.Form_RequiredField);
					return;
				}
				
				this.ModelState.AddModelError(nameof(Password), validationService.ValidatePassword(password));
			}
		}

	}
}
