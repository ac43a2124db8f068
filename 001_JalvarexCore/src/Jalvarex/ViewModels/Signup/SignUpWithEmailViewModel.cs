/*
 * Handles sign-up for an email that has no account yet. Initialize builds a UserInfo from the
 * passed email and the device language. The password is validated on each change, and NextCommand
 * creates the account once the usage terms are accepted. Declining the terms opens the terms page
 * instead, and an API failure is attached to the password field.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Jalvarex.ApiModels.Entities;
using Jalvarex.ApiModels.Responses;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Models.Bindings;
using static Jalvarex.Lib.Models.Regions;
using Jalvarex.Lib.Services;
using Jalvarex.Lib.Resources;
using Jalvarex.ViewModels.Common;
using Jalvarex.ViewModels.Home;
using MvvmCross.Commands;
using Valvonix.Toolbox.Services;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ViewModels.Signup
{
	public class SignUpWithEmailViewModelParams
	{
		public string Email { get; set; }
	}
	
	public class SignUpWithEmailViewModel : BaseViewModel<SignUpWithEmailViewModelParams>
	{
		private readonly ApiClient apiClient;
		private readonly Valvonix.MvvmCross.UserInteraction.IUserInteraction ui;
		private readonly ValidationService validationService;
		private readonly UserSession userSession;
		private UserInfo user;
		private string password;

		public ModelState ModelState { get; }
		
		public bool CanBack => true;
		
		/// <summary>
		/// The value always comes from the UserInfo built in Initialize.
		/// </summary>
		public string Email
		{
			get => user.Email;
			set { } // dummy empty setter pour éviter le binding
		}

		public string Password
		{
			get => password;
			set
			{
				SetProperty(ref password, value);
				ValidateForm();
			}
		}

		public FocusInteraction FocusInteraction { get; } = new FocusInteraction();
		
		public SignUpWithEmailViewModel(
			ApiClient apiClient,
			Valvonix.MvvmCross.UserInteraction.IUserInteraction ui,
			UserSession userSession)
		{
			this.apiClient = apiClient;
			this.ui = ui;
			this.userSession = userSession;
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
		}

		public override Task Initialize()
		{
			user = new UserInfo()
			{
				Email = Parameter.Email
			};
				
			// Uses the same rule as social registration: the two-letter culture code, for example
			// "de" from de-DE, is kept only if JalvarexEcallLanguages has that key.
			var lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
			if (JalvarexEcallLanguages.ContainsKey(lang))
			{
				user.EcallLanguage = lang;
			}
			
			// Runs after user is built, so validation sees the initial empty password and records
			// the required-field error.
			ValidateForm();
			return Task.FromResult(false);
		}
		
		public IMvxCommand NextCommand	=> MakeCommand(async () =>
			{
				if(!ModelState.IsValid) return;
				// The terms prompt appears on every Next press, because acceptance is not stored
				// here.
				var accepted = await ui.Confirm(Texts.SignUpWithEmail_AcceptUsageConditions, null, Texts.OK, Texts.SignUpWithEmail_ReadUsageConditions);
				if (!accepted)
				{
					// Returns after opening the terms page and leaves the form as it was. The
					// account is created only after a later prompt is accepted.
					await Navigation.Navigate<InternalWebViewModel, InternalWebViewModelParams>(new InternalWebViewModelParams() { Url = apiClient.UrlLink + JalvarexSetting.UsageTerms });
					return;
				}
				
				
				var dismiss = new System.Threading.CancellationTokenSource();
				ui.ActivityIndicator(dismiss.Token);
				var result = await apiClient.CreateAccountWithPassword(user, password, BackCancel.Token);
				dismiss.Cancel();
				if (result.IsSuccess)
				{
					await Navigation.Navigate<HomeViewModel>();
				}
				else
				{
					ModelState.AddApiError(nameof(Password), result);
				}
			},
			() => ModelState.IsValid);

		private void ValidateForm()
		{
			using (ModelState.StartValidationGroup())
			{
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
