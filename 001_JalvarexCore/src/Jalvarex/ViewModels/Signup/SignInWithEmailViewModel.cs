/*
 * Handles the first step of email sign-in. The email is trimmed and checked on every change, and
 * NextCommand asks the API whether an account exists for it. Depending on the answer, it shows an
 * invalid-email error, moves to the password step, or moves to the sign-up screen, passing the
 * email along.
 */
using System;
using Jalvarex.ApiModels.Responses;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Models.Bindings;
using Jalvarex.Lib.Services;
using Jalvarex.Lib.Resources;
using MvvmCross.Commands;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ViewModels.Signup
{
	public class SignInWithEmailViewModel : BaseViewModel
	{
		private readonly ApiClient apiClient;
		private readonly Valvonix.MvvmCross.UserInteraction.IUserInteraction ui;
		private readonly ValidationService validationService;
		private string email;

		public ModelState ModelState { get; }

		public string Email
		{
			get => email;
			set
			{
				SetProperty(ref email, value);
				ValidateForm();
			}
		}

		public SignInWithEmailViewModel(
			ApiClient apiClient,
			Valvonix.MvvmCross.UserInteraction.IUserInteraction ui) : base(true)
		{
			this.apiClient = apiClient;
			this.ui = ui;
			this.validationService = new ValidationService(BackCancel.Token);
			
			this.ModelState = new ModelState(BackCancel.Token);
			this.ModelState.PropertyChanged += (sender, args) =>
			{
				NextCommand.RaiseCanExecuteChanged();
			};
			this.ModelState.Validated += (sender, args) =>
			{
				this.RaisePropertyChanged(nameof(this.ModelState));
			};

			// Validates the initial empty email so the required-field error is present from
			// construction.
			ValidateForm();
		}

		public IMvxCommand NextCommand => MakeCommand(async () =>
			{
				// This guard inside the body, on top of the canExecute check, stops an invalid
				// form from ever reaching the API.
				if (!ModelState.IsValid) return;

				var dismiss = new System.Threading.CancellationTokenSource();
				ui.ActivityIndicator(dismiss.Token);
				var result = await apiClient.AccountExists(email, BackCancel.Token);
				dismiss.Cancel();
				if (result.IsSuccess)
				{
					// A successful call can still report the address as invalid, and that becomes
					// a field error instead of a navigation.
					if (result.IsEmailInvalid)
					{
						ModelState.AddModelError(nameof(Email), Texts.SignInWithEmail_InvalidEmailBody);
					}
					else if(result.AccountExists)
					{
						await Navigation.Navigate<SignInWithEmailStep2ViewModel, SignInWithEmailStep2ViewModelParams>(new SignInWithEmailStep2ViewModelParams() { Email = email});
					}
					else
					{
						await Navigation.Navigate<SignUpWithEmailViewModel, SignUpWithEmailViewModelParams>(new SignUpWithEmailViewModelParams() { Email = email});
					}
				}
				else
				{
					ModelState.AddApiError(nameof(Email), result);
				}
			},
			() => ModelState.IsValid);

		private void ValidateForm()
		{
			using (ModelState.StartValidationGroup())
			{
				email = email.TrimSafe();
				if (string.IsNullOrWhiteSpace(email))
				{
					this.ModelState.AddModelError(ModelState.GlobalError, Texts.Form_RequiredField);
					return;
				}
				// The length check happens after trimming: 201 characters fails here, while 200
				// goes on to ValidateEmail.
				if (email.Length > 200)
				{
					this.ModelState.AddModelError(nameof(Email), Texts.Form_FieldTooLong);
					return;
				}
				
				this.ModelState.AddModelError(nameof(Email), validationService.ValidateEmail(email));
			}
		}

	}
}
