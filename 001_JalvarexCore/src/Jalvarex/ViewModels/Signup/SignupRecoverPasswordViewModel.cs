/*
 * Handles the password-reset form. The navigation parameter is a recovery session id. The new
 * password and its confirmation are validated on each change, and ModelState changes re-check
 * SaveCommand.
 */
using System.Threading.Tasks;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Models.Bindings;
using Jalvarex.Lib.Services;
using Jalvarex.Lib.Resources;
using MvvmCross.Commands;

namespace Jalvarex.ViewModels.Signup
{
	public partial class SignupRecoverPasswordViewModel : BaseViewModel<string>
	{
		private readonly ApiClient apiClient;
		private readonly Valvonix.MvvmCross.UserInteraction.IUserInteraction ui;
		private string recoverPasswordSessionId;
		private string password;
		private string password2;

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

		public string Password2
		{
			get => password2;
			set
			{
				SetProperty(ref password2, value);
				ValidateForm();
			}
		}

		public SignupRecoverPasswordViewModel(
			ApiClient apiClient,
			Valvonix.MvvmCross.UserInteraction.IUserInteraction ui)
		{
			this.apiClient = apiClient;
			this.ui = ui;
			
			// ModelState has to exist before either property setter calls ValidateForm.
			this.ModelState = new ModelState(BackCancel.Token);
			this.ModelState.PropertyChanged += (sender, args) =>
			{
				SaveCommand.RaiseCanExecuteChanged();
			};
			this.ModelState.Validated += (sender, args) =>
			{
				this.RaisePropertyChanged(nameof(this.ModelState));
			};
		}

		public override Task Initialize()
		{
			recoverPasswordSessionId = Parameter;
			return Task.FromResult(false);
		}

		private void ValidateForm()
		{
			using (ModelState.StartValidationGroup())
			{
				// The two blank checks are independent: a blank password adds the required error
				// but validation continues, and only a blank confirmation returns early. For
				// example, an empty password with confirmation "abc" gives both the required error
				// and a mismatch on Password2, while "abc" and "abd" give only the mismatch.
				if (string.IsNullOrWhiteSpace(password))
				{
					this.ModelState.AddModelError(ModelState.GlobalError, Texts.Form_RequiredField);
				}
				if (string.IsNullOrWhiteSpace(password2))
				{
					this.ModelState.AddModelError(ModelState.GlobalError, Texts.Form_RequiredField);
					return;
				}
				
				if (password2 != password)
				{
					this.ModelState.AddModelError(nameof(Password2), Texts.Form_PasswordsDifferent);
				}
			}
		}
	}
}
