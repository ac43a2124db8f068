/*
 * Offers the sign-in choices. Email opens the email flow, while Facebook and Google log in through
 * their service, ask the API whether an account exists for the returned email, and then either
 * sign in or register. Both social commands follow the same path: an activity indicator tied to a
 * CancellationTokenSource, then AccountExists, then SignInWith… or Register. On success they store
 * the photo in the session and navigate home. API failures show the first global error from a
 * ModelState, and a network error on the existence check ends without a message.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalvarex.ApiModels.Entities;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Models.Bindings;
using static Jalvarex.Lib.Models.Regions;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using Jalvarex.ViewModels.Common;
using Jalvarex.ViewModels.Home;
using MvvmCross;
using MvvmCross.Logging;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ViewModels.Signup
{
	public class SignInSelectMethodViewModel : BaseViewModel
	{
		private readonly UserSession userSession;
		private readonly Valvonix.MvvmCross.UserInteraction.IUserInteraction ui;
		private readonly ApiClient apiClient;

		public SignInSelectMethodViewModel(
			UserSession userSession, 
			Valvonix.MvvmCross.UserInteraction.IUserInteraction ui,
			ApiClient apiClient) : base(true)
		{
			this.userSession = userSession;
			this.ui = ui;
			this.apiClient = apiClient;
		}

		public ICommand CloseCommand => MakeCommand(async() =>
		{
			await Navigation.Close(this);
		});
		
		public ICommand EmailCommand => MakeCommand(async () =>
		{
			Log.Trace($"Action Email called {GetType().Name}");
			await Navigation.Navigate<SignInWithEmailViewModel>();
		});

		/// <summary>
		/// Creates an account for a social login that has no account yet. The caller's indicator is
		/// cancelled before the usage-terms prompt appears. Declining opens the terms page and
		/// returns without creating anything, so the login has to be started again.
		/// </summary>
		private async Task Register(CancellationTokenSource dismissWaiter, UserInfo user, string provider, string secret, string photo)
		{
			// For example, a culture of fr-FR gives "fr". EcallLanguage is set only if that code
			// is a key of JalvarexEcallLanguages; otherwise it is left as the login service
			// supplied it.
			var lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
			if (JalvarexEcallLanguages.ContainsKey(lang))
			{
				user.EcallLanguage = lang;
			}

			dismissWaiter.Cancel();
			var accepted = await ui.Confirm(Texts.SignUpWithEmail_AcceptUsageConditions, null, Texts.OK, Texts.SignUpWithEmail_ReadUsageConditions);
			if (!accepted)
			{
				await Navigation.Navigate<InternalWebViewModel, InternalWebViewModelParams>(new InternalWebViewModelParams() { Url = apiClient.UrlLink + JalvarexSetting.UsageTerms });
				return;
			}
			
			// A new source drives the indicator during account creation, because the caller's
			// source is already cancelled.
			dismissWaiter = new CancellationTokenSource();
			ui.ActivityIndicator(dismissWaiter.Token);
			var result = await apiClient.CreateAccount(user, secret, provider, BackCancel.Token);
			if (result.IsSuccess)
			{
				// A blank photo keeps whatever photo is already in the session.
				if (!string.IsNullOrWhiteSpace(photo))
				{
					userSession.Photo = photo;
					userSession.SaveSession();
				}

				await Navigation.Navigate<HomeViewModel>();
			}
			else
			{
				dismissWaiter.Cancel();
				var errorModel = new ModelState(BackCancel.Token);
				errorModel.AddApiError(ModelState.GlobalError, result);
				await ui.Alert(errorModel.Errors[ModelState.GlobalError][0], "", Texts.OK);
			}

			// The indicator is also cancelled on the success path, after navigation to home
			// completes.
			dismissWaiter.Cancel();
			dismissWaiter.Dispose();
		}

		public ICommand FacebookCommand => MakeCommand(async () =>
		{
			var serv = Mvx.Resolve<IFacebookService>();
			var loginResult = await serv.Login();
			// A null result or a null user ends the command without any message.
			if (loginResult?.User == null) return;
			// si l'email n'est pas renseigné, erreur
			if (string.IsNullOrWhiteSpace(loginResult.User.Email))
			{
				await ui.Alert(Texts.SignIn_FacebookEmailRequired, "", "OK");
				return;
			}

			// The using block disposes the indicator source on every exit, including the early
			// return on a network error.
			using (var dismiss = new CancellationTokenSource())
			{
				ui.ActivityIndicator(dismiss.Token);
				var exists = await apiClient.AccountExists(loginResult.User.Email, BackCancel.Token);
				// An invalid email is handled like a failed check and falls through to the generic
				// server-error alert below.
				if (exists.IsSuccess && !exists.IsEmailInvalid)
				{
					if (exists.AccountExists)
					{
						var result = await apiClient.SignInWithFacebook(loginResult.User, loginResult.IdToken, BackCancel.Token);
						if (result.IsSuccess)
						{
							if (!string.IsNullOrWhiteSpace(loginResult.Photo))
							{
								userSession.Photo = loginResult.Photo;
								userSession.SaveSession();
							}

							// The indicator is cancelled only after navigation to home completes.
							await Navigation.Navigate<HomeViewModel>();
							dismiss.Cancel();
						}
						else
						{
							dismiss.Cancel();
							var errorModel = new ModelState(BackCancel.Token);
							errorModel.AddApiError(ModelState.GlobalError, result);
							await ui.Alert(errorModel.Errors[ModelState.GlobalError][0], "", Texts.OK);
						}
					}
					else
					{
						// For accounts that don't exist yet, Register takes over the indicator and
						// the terms prompt.
						await Register(dismiss, loginResult.User, "facebook", loginResult.IdToken, loginResult.Photo);
					}
				}
				else
				{
					dismiss.Cancel();
					if (exists.ErrorCode == ApiErrorCode.NetworkError)
					{
						return;
					}

					await ui.Alert(Texts.ApiServer_InternalServerError, "", Texts.OK);
				}
			}
		});

		public ICommand GoogleCommand => MakeCommand(async () =>
		{
			var serv = Mvx.Resolve<IGoogleService>();

			// A first indicator covers the Google login itself, and the callback given to Login
			// cancels it.
			var loginIndicatorDismiss = new CancellationTokenSource();
			ui.ActivityIndicator(loginIndicatorDismiss.Token);
			var loginResult = await serv.Login(() => loginIndicatorDismiss.Cancel());

			// A blank or missing email ends the command silently, while the Facebook path shows an
			// alert in that case.
			if (!string.IsNullOrWhiteSpace(loginResult?.User?.Email))
			{
				using (var dismiss = new CancellationTokenSource())
				{
					ui.ActivityIndicator(dismiss.Token);
					var exists = await apiClient.AccountExists(loginResult.User.Email, BackCancel.Token);
					if (exists.IsSuccess && !exists.IsEmailInvalid)
					{
						if (exists.AccountExists)
						{
							var result = await apiClient.SignInWithGoogle(loginResult.User, loginResult.IdToken, BackCancel.Token);
							if (result.IsSuccess)
							{
								if (!string.IsNullOrWhiteSpace(loginResult.Photo))
								{
									userSession.Photo = loginResult.Photo;
									userSession.SaveSession();
								}

								await Navigation.Navigate<HomeViewModel>();
								dismiss.Cancel();
							}
							else
							{
								dismiss.Cancel();
								var errorModel = new ModelState(BackCancel.Token);
								errorModel.AddApiError(ModelState.GlobalError, result);
								await ui.Alert(errorModel.Errors[ModelState.GlobalError][0], "", Texts.OK);
							}
						}
						else
						{
							await Register(dismiss, loginResult.User, "google", loginResult.IdToken, loginResult.Photo);
						}
					}
					else
					{
						dismiss.Cancel();
						if (exists.ErrorCode == ApiErrorCode.NetworkError)
						{
							return;
						}

						await ui.Alert(Texts.ApiServer_InternalServerError, "", Texts.OK);
					}
				}
			}
		});
	}
}
