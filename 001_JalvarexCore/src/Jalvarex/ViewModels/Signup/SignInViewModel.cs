/*
 * Runs the sign-in landing screen. It shows an update-required or session-expired alert based on
 * its parameter, first when the view appears and then for each DisconnectionMessage. It also opens
 * the sign-in method choice as a modal.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Resources;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.Toolbox.Services;

namespace Jalvarex.ViewModels.Signup
{
	public class SignInViewModelParam
	{
		public bool Disconnected { get; set; }
		public bool UpgradeRequired { get; set; }
	}

	// published when the session ends by itself (expired, update required); the sign-in screen says why
	public class DisconnectionMessage : MvxMessage
	{
		public DisconnectionMessage(object sender, SignInViewModelParam param) : base(sender)
		{
			Params = param;
		}

		public SignInViewModelParam Params { get; }
	}

	public class SignInViewModel : BaseViewModel<SignInViewModelParam>
	{
		/// <summary>
		/// Kept in a field so the messenger subscription token stays referenced for as long as the
		/// view model lives.
		/// </summary>
		private IDisposable subscription;
		
		protected override void ViewAppearingFirstTime()
		{
			_ = Check();
			subscription = Mvx.Resolve<IMvxMessenger>().SubscribeOnMainThread<DisconnectionMessage>(m =>
			{
				// The message's parameters replace the navigation parameter before Check runs
				// again.
				Parameter = m.Params;
				_ = Check();
			});
		}

		private async Task Check()
		{
			// The upgrade check comes first: if both flags are set, only the update alert shows,
			// followed by opening the store. A null Parameter shows nothing.
			if (Parameter?.UpgradeRequired ?? false)
			{
				await Mvx.Resolve<IUserInteraction>().Alert(Texts.App_UpdateRequired_Body, Texts.App_UpdateRequired_Title, Texts.OK);
				Mvx.Resolve<IHardwareInfo>().OpenStoreOnAppUpdate();
			}
			else if (Parameter?.Disconnected ?? false)
			{
				await Mvx.Resolve<IUserInteraction>().Alert(Texts.SignIn_SessionExpired_Body, Texts.SignIn_SessionExpired_Title, Texts.OK);
			}
		}

		public ICommand SignInCommand => MakeCommand(async () =>
		{
			await Navigation.Navigate<SignInSelectMethodViewModel>(PresentationConstants.PresentModalBundle);
		});

		public List<string> PageTexts { get; } = new List<string>
		{
			Texts.SignIn_Subheadline,
			Texts.SignIn_Subheadline2,
			Texts.SignIn_Subheadline3
		};
	}
}
