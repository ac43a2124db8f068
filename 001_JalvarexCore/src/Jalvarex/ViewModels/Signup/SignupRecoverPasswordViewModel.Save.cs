using System.Threading;
using Jalvarex.Lib.Resources;
using MvvmCross.Commands;

namespace Jalvarex.ViewModels.Signup
{
	// The recovery session id of the reset mail's link sets the new password; the screen closes once it is changed.
	public partial class SignupRecoverPasswordViewModel
	{
		/// <summary>
		/// Runs only on a valid form. On success it confirms, then closes this screen; on failure
		/// the API error goes under Password.
		/// </summary>
		public IMvxCommand SaveCommand => MakeCommand(async () =>
		{
			if (!ModelState.IsValid) return;

			using (var dismiss = new CancellationTokenSource())
			{
				ui.ActivityIndicator(dismiss.Token);
				var result = await apiClient.RecoverPassword(recoverPasswordSessionId, password, BackCancel.Token);
				dismiss.Cancel();
				if (result.IsSuccess)
				{
					await ui.Alert(Texts.SignupRecoverPassword_PasswordChanged, "", Texts.OK);
					await Navigation.Close(this);
				}
				else
				{
					ModelState.AddApiError(nameof(Password), result);
				}
			}
		}, () => ModelState.IsValid);
	}
}
