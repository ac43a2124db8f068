/*
 * Runs the crash alert screen. On construction it posts an alert notification and starts a
 * 120-second countdown that updates the displayed time about once a second. When the countdown
 * runs out, the alert becomes confirmed and a second notification is posted. The user can also
 * close, cancel, confirm early or call. For users without a subscription, the country code of the
 * current position is looked up in the background, and a matching emergency number makes the call
 * option visible. ClearTimer is the shared teardown, reached from the back cancellation token, the
 * commands and Dispose.
 */
using System;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using Jalvarex.Lib.Models.Infra;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Valvonix.Toolbox.Tools;
using Valvonix.Toolbox.Services;
using Jalvarex.ApiModels.Entities;
using MvvmCross;
using System.Collections.Generic;
using System.Globalization;

namespace Jalvarex.ViewModels.Home
{
	public class AccidentViewModel : BaseViewModel, IDisposable
	{
		private readonly IMvxMessenger messenger;
		private readonly INotificationService notificationService;
		private readonly WorkerService workerService;
		private string headlineTitleLine2 = Texts.Accident_TitleLine2;
		private Timer2 timer;
		private string emergencyTitle;
		private RichString alertTime;
		private bool isConfirmed;
		private string currentEmergencyPhone;
		private bool isEmergencyVisible;

		/// <summary>
		/// Lookup is by exact key with the default case-sensitive comparer. A country missing from
		/// this table leaves the emergency option hidden and the phone null.
		/// </summary>
		Dictionary<string, string> CountryEmergencyPhones = new Dictionary<string, string>
		{
			{ "DE", "112" },
			{ "GB", "112" },
			{ "AT", "112" },
			{ "BE", "112" },
			{ "DK", "112" },
			{ "ES", "112" },
			{ "GR", "112" },
			{ "PT", "112" },
			{ "FR", "112" },
			{ "IT", "112" },

			{ "BR", "911" },
			{ "CA", "911" },
			{ "US", "911" },

			{ "CN", "119" },
			{ "HK", "999" },

			{ "GP", "18" }, // Guadeloupe
			{ "RE", "18" }, // Réunion
			{ "MQ", "18" }, // Martinique
			{ "CH", "112" },
			{ "TH", "1554" },
			{ "IL", "112" },
			{ "JP", "119" },
			{ "VN", "115" },
		};

		public AccidentViewModel(IMvxMessenger messenger, INotificationService notificationService, WorkerServiceFactory workerServiceFactory, UserSession userSession) : base(true)
		{
			this.messenger = messenger;
			this.notificationService = notificationService;
			workerService = workerServiceFactory.WorkerService;

			AlertTime = new RichString();
			// The end time is fixed once here, so the countdown follows the wall clock and does
			// not depend on how many ticks actually fire.
			var endTime = DateTime.Now.AddSeconds(120);
			isConfirmed = false;
			bool hasSubscription = userSession.User?.Subscription != null;

			AlertHeadline = hasSubscription ? Texts.Accident_Headline : Texts.Accident_Headline_NotSubscribed;
			AlertConfirmed = hasSubscription ? Texts.Accident_AlertConfirmed : Texts.Accident_AlertConfirmed_NotSubscribed;

			notificationService.NotifyLocal(
				Texts.Accident_NotifAlertDetectedTitle, Texts.Accident_NotifAlertDetectedBody, "",
				NotificationSoundType.Alert);

			timer = new Timer2(o =>
			{
				// Adding 0.5 before truncating rounds to the nearest second. For example, 89.6 s
				// left becomes 90, which gives m = 1 and remaining = 30, shown as "1:30".
				var remaining = (int)((endTime - DateTime.Now).TotalSeconds + 0.5);
				// "0:00" is still displayed; expiry is only handled once the rounded value goes
				// negative, about half a second past the end time.
				if (remaining >= 0)
				{
					var m = remaining / 60;
					remaining -= m * 60;

					AlertTime = new RichString
					{
						new RichPart(string.Format("{0}:{1:00}", m, remaining), RichStyle.BigFont0)
					};

					return;
				}

				// The timer is cleared before the confirmed notification is posted, because
				// ClearTimer also clears notifications and would otherwise remove that new one.
				ClearTimer();

				IsConfirmed = true;

				notificationService.NotifyLocal(
					Texts.Accident_NotifAlertConfirmedTitle,
					hasSubscription ? Texts.Accident_NotifAlertConfirmedBody : Texts.Accident_NotifAlertConfirmedBody_NotSubscribed,
					"",
					NotificationSoundType.None);
			}, null, 1000, 1000, false);

			// Leaving the screen through back cancellation stops the countdown, so it cannot
			// confirm the alert after the screen has gone.
			BackCancel.Token.Register(ClearTimer);

			if (!hasSubscription)
			{
				workerService.PositionCountryCode
				.ContinueWith(t =>
				{
					// Does nothing if the screen is already being left or if no country code came
					// back.
					if (BackCancel.IsCancellationRequested || !t.IsCompleted || t.Result == null) return;
					var countryCode = t.Result;
					try
					{
						// validate country code
						var countryName = new RegionInfo(countryCode).Name;

						if (CountryEmergencyPhones.TryGetValue(countryCode, out var emergencyPhone))
						{
							Log.Trace($"Country code:{countryCode} name:{countryName} emergencyPhone:{emergencyPhone}");

							EmergencyTitle = string.Format(Texts.Accident_CallEmergencyPhone, emergencyPhone);
							// currentEmergencyPhone stays null unless a match is found here, so
							// CallCommand then only confirms the alert and does not dial.
							currentEmergencyPhone = emergencyPhone;
							IsEmergencyVisible = true;
						}
						else
						{
							Log.Trace($"Country code:{countryCode} name:{countryName} emergencyPhone:unknown");
						}
					}
					catch (ArgumentException)
					{
						Log.Error($"RegionInfo argument exception, country code:{countryCode}");
					}
				});
			}
		}

		/// <summary>
		/// Once the value is set to true, the second headline line switches to the confirmed text.
		/// Setting it back to false does not restore the earlier text.
		/// </summary>
		public bool IsConfirmed
		{
			get => isConfirmed;
			set
			{
				SetProperty(ref isConfirmed, value);
				if (isConfirmed)
					HeadlineTitleLine2 = Texts.Accident_Confirmed_TitleLine2;
			}
		}

		public RichString AlertTime
		{
			get => alertTime;
			set => SetProperty(ref alertTime, value);
		}

		public string AlertHeadline { get; }

		public string AlertConfirmed { get; }

		public string HeadlineTitleLine2
		{
			get => headlineTitleLine2;
			set => SetProperty(ref headlineTitleLine2, value);
		}

		public string EmergencyTitle
		{
			get => emergencyTitle;
			set => SetProperty(ref emergencyTitle, value);
		}

		public bool IsEmergencyVisible
		{
			get => isEmergencyVisible;
			set => SetProperty(ref isEmergencyVisible, value);
		}

		/// <summary>
		/// The timer is nulled, so repeated calls from the token, the commands and Dispose cancel
		/// it only once. Notifications are cleared on every call.
		/// </summary>
		private void ClearTimer()
		{
			if (timer != null)
			{
				timer.Cancel();
				timer.Dispose();
				timer = null;
			}

			notificationService.ClearNotifications();
		}

		/// <summary>
		/// Closing resumes the last trip without cancelling the crash alert.
		/// </summary>
		public IMvxCommand CloseCommand => MakeCommand(async () =>
		{
			messenger.PublishResumeLastTrip(this);
			await Navigation.Close(this);
		});

		/// <summary>
		/// Cancelling stops the countdown, withdraws the crash alert through the worker and resumes
		/// the last trip with the flag set to true.
		/// </summary>
		public IMvxCommand CancelCommand => MakeCommand(async () =>
		{
			ClearTimer();
			workerService.CancelCrashAlert();
			messenger.PublishResumeLastTrip(this, true);
			await Navigation.Close(this);
		});

		public IMvxCommand ConfirmCommand => MakeCommand(() =>
		{
			ClearTimer();
			IsConfirmed = true;
			workerService.ConfirmCrashAlert();
		});

		/// <summary>
		/// Confirms first if the alert is not already confirmed, then dials only when an emergency
		/// number was found.
		/// </summary>
		public IMvxCommand CallCommand => MakeCommand(() =>
		{
			if (!isConfirmed)
			{
				ClearTimer();
				IsConfirmed = true;
				workerService.ConfirmCrashAlert();
			}
			if (currentEmergencyPhone != null)
				Mvx.Resolve<IHardwareInfo>().Dial(currentEmergencyPhone);
		});

		public void Dispose()
		{
			ClearTimer();
		}
	}
}
