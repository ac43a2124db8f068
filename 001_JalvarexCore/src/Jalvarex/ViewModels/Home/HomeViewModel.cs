/*
 * Drives the home screen of a ride-tracking app paired with a Jalvarex device: it mirrors the
 * worker service's home state, ride figures, light mode and device battery into bindable
 * properties, and turns taps into state changes or light commands. The constructor wires
 * user-session and geolocation subscriptions that feed a CallToActionManager, whose shown item
 * depends on the current home state. ViewAppearingFirstTime starts the worker service, hooks its
 * events and syncs the initial state through OnChangeHomeState. After cancellable delays it
 * enables the call-to-action banner and may show an ad. OnChangeHomeState is where transitions
 * start or stop the location timer, open modal screens and raise change notifications. Dispose,
 * also reached from OnBack, cancels BackCancel and releases the stored subscriptions, the timer
 * and the service; BleDeviceViewModel maps a Bluetooth device style to an icon and a pairing flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalvarex.Lib;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Models.Infra;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using Jalvarex.ViewModels.Signup;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ViewModels.Home
{
    public sealed class HomeViewModel : BaseViewModel<string>, IDisposable
    {
        private readonly IMvxMessenger messenger;
        private readonly ILocationService locationService;
        private readonly UserSession userSession;
        private readonly WorkerServiceFactory workerServiceFactory;
        private readonly IMvxLog log;

        /// <summary>
        /// Assigned only when the constructor runs past its early return, so it can stay null and
        /// is disposed with a null-conditional call.
        /// </summary>
        private readonly IDisposable userSessionChangedSubscription;
        private readonly IDisposable geolocAuthorizationSubscription;
        /// <summary>
        /// Set in ViewAppearingFirstTime, not in the constructor, because the battery stream comes
        /// from the service started there.
        /// </summary>
        private IDisposable batteryLevelChangeSubscription;
        /// <summary>
        /// Starts disabled in the constructor and is enabled two seconds after the view first
        /// appears, so the banner does not flash during startup.
        /// </summary>
        private readonly CallToActionManager callToActionManager = new CallToActionManager();
        private IDisposable positionFoundChangedMessageSubscription;
        private WorkerService workerService;
        private RichString rideSpeed;
        private RichString rideTime;
        private RichString rideDistance;
        private HomeState currentHomeState;
        private LightMode jalvarexLightMode;
        private string jalvarexBatteryCharge;
        /// <summary>
        /// Drives the width of the battery drawing; kept separate from the display string because
        /// an unknown level shows "---" while the bar is drawn full at 100.
        /// </summary>
        private int jalvarexBatteryChargePercent;
        /// <summary>
        /// Navigation parameter captured in Initialize; the value "myInfo" opens MyInfoViewModel
        /// when the view first appears.
        /// </summary>
        private string screenToOpen;
        private bool isLightControlOn = true;
        /// <summary>
        /// Starts on the "not OK" image, matching the Disabled handling in OnChangeHomeState, and
        /// switches only on transitions into or out of Disabled.
        /// </summary>
        private string statusImage = "res:images.deviceNok";
        /// <summary>
        /// Null while no location refresh timer runs; StartTimer and StopTimer keep at most one
        /// instance alive.
        /// </summary>
        private Timer2 timer;
        /// <summary>
        /// Guards Dispose so that OnBack and an explicit Dispose call do not release resources
        /// twice.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Raised through InvokeOnMainThread just before currentHomeState takes the new value,
        /// carrying both the old and the new state.
        /// </summary>
        public event EventHandler<HomeStateEventArgs> CurrentHomeStateChanging;

        public string StatusImage
        {
            get => statusImage;
            set => SetProperty(ref statusImage, value);
        }

        public string PauseTitle => currentHomeState == HomeState.Paused ? Texts.Home_ResumeTrip : Texts.Home_PauseTrip;
        public string CtoTitle => callToActionManager.GetItem(currentHomeState)?.DisplayTitle;

        public bool IsCallToActionVisible => callToActionManager.IsVisible(currentHomeState);

        /// <summary>
        /// These three flags rely on the HomeState enum order: any state ordered after Idle counts
        /// as running, and Disabled and anything before it count as disabled.
        /// </summary>
        public bool IsStateRunning => currentHomeState > HomeState.Idle;
        public bool IsStateIdle => currentHomeState == HomeState.Idle;
        public bool IsStateDisabled => currentHomeState <= HomeState.Disabled;
        public LightMode JalvarexLightMode => jalvarexLightMode;

        /// <summary>
        /// Updates the local mode and notifies the view first; the device is written only when
        /// setOnDevice is true and the mode is not Unknown. The previous mode is passed along with
        /// the new one.
        /// </summary>
        private async Task SetJalvarexLightMode(LightMode mode, bool setOnDevice = true)
        {
            var old = jalvarexLightMode;
            jalvarexLightMode = mode;
            RaisePropertyChanged(() => JalvarexLightMode);
            if (setOnDevice && mode != LightMode.Unknown)
            {
                await workerServiceFactory.JalvarexService.SetJalvarexLightMode(old, mode);
            }
        }

        /// <summary>
        /// Falls back to a generic status text when the service reports no device name; refreshed
        /// when the connection state changes.
        /// </summary>
        public string JalvarexName => workerServiceFactory.JalvarexService.JalvarexName ?? Texts.Home_JalvarexStatus;

        /// <summary>
        /// Battery displayed to the user (integer percent or --- if unknown)
        /// </summary>
        public string JalvarexBatteryCharge
        {
            get => jalvarexBatteryCharge;
            set
            {
                // The battery image is computed from jalvarexBatteryChargePercent, so it is
                // re-raised whenever the displayed text changes.
                SetProperty(ref jalvarexBatteryCharge, value);
                RaisePropertyChanged(() => JalvarexBatteryImage);
            }
        }

        public string JalvarexBatteryImage
        {
            get
            {
                // Maps 0..100 percent onto a fill width of 1..74 units. For 50 percent: 1 +
                // 50*73/100.0 = 37.5, floored to 37, so the fill ends at x = 47.
                var maskWidth = (int)Math.Floor(1 + (jalvarexBatteryChargePercent * 73 / 100.0));
                var imageDisplayWidth = maskWidth + 10;

                // Builds an inline SVG: the first path is the fixed battery outline, and the
                // second is the inner fill, whose right edge is moved by text replacement.
                var svg = new StringBuilder(
                        "string:<svg viewBox=\"0 0 100 44\" fill=\"#000000\"><path d=\"M98,17 L94,17 L94,10 C94,4.486 89.514,0 84,0 L10,0 C4.486,0 0,4.486 0,10 L0,34 C0,39.514 4.486,44 10,44 L84,44 C89.514,44 94,39.514 94,34 L94,27 L98,27 C99,27 100,26 100,24.999 L100,19 C100,18 99,17 98,17 Z M90,34 C90,37.309 87.309,40 84,40 L10,40 C6.691,40 4,37.309 4,34 L4,10 C4,6.691 6.691,4 10,4 L84,4 C87.309,4 90,6.691 90,10 L90,34 Z\"/>")
                    .Append(
                        new StringBuilder("<path d=\"M84,7 L10,7 C8.346,7 7,8.346 7,10 L7,34 C7,35.654 8.346,37 10,37 L84,37 C85.654,37 87,35.654 87,34 L87,10 C87,8.346 85.654,7 84,7 Z\"/>")
                            .Replace("84,", (imageDisplayWidth) + ",")
                            .Replace("85.654", (maskWidth + 11) + ".654")
                            .Replace("87,", (maskWidth + 13) + ",")
                    )
                    .Append("</svg>");

                return svg.ToString();
            }
        }

        public RichString RideDistance
        {
            get => rideDistance;
            set => SetProperty(ref rideDistance, value);
        }

        public RichString RideTime
        {
            get => rideTime;
            set => SetProperty(ref rideTime, value);
        }

        public RichString RideSpeed
        {
            get => rideSpeed;
            set => SetProperty(ref rideSpeed, value);
        }

        /// <summary>
        /// Hidden when the user has collapsed the light controls or when the home state is ordered
        /// before Idle.
        /// </summary>
        public bool IsLightControlVisible => !IsLightControlOn || currentHomeState < HomeState.Idle ? false : true;

        public bool IsLightControlOn
        {
            get => isLightControlOn;
            set
            {
                // Visibility depends on this flag, so it is re-raised alongside it.
                SetProperty(ref isLightControlOn, value);
                RaisePropertyChanged(() => IsLightControlVisible);
            }
        }

        public HomeViewModel(
            IMvxMessenger messenger,
            ILocationService locationService, 
            UserSession userSession,
            WorkerServiceFactory workerServiceFactory,
            IMvxLog logger)
        {
            this.messenger = messenger;
            this.locationService = locationService;
            this.userSession = userSession;
            this.workerServiceFactory = workerServiceFactory;
            this.log = logger;

            // Without a logged-in user the session is cleared and construction stops early.
            // Subscriptions and call-to-action items stay unset, which is why Dispose null-checks
            // them.
            if (userSession.User == null)
            {
                userSession.ClearSession(true, false);
                return;
            }

            // Starts with an unknown light mode and an unknown battery ("---", full bar) until the
            // device reports values.
            jalvarexLightMode = LightMode.Unknown;
            UpdateBatteryCharge(-1);

            callToActionManager.Enabled = false;

            // Items 1, 2 and 7 are only prepared here and added or removed later by the
            // user-session subscription. Each flag says in which state group (disabled, idle,
            // running) the item may show.
            var completeYourProfileItem = new CallToActionItem
            {
                Id = 1, 
                DisplayTitle = Texts.Home_Cto_CompleteYourProfile,
                IsVisibleOnDisabled = true,
                IsVisibleOnIdle = true,
                IsVisibleOnRunning = true,
                Priority = 140,
                RemoveOnTap = false,
                ActionOnTap = item => Navigation.Navigate<MyInfoViewModel>()
            };

            var enableEcallItem = new CallToActionItem
            {
                Id = 2,
                DisplayTitle = Texts.Home_Cto_EnableEcall,
                IsVisibleOnIdle = true,
                IsVisibleOnRunning = true,
                RemoveOnTap = true,
                Priority = 100,
                ActionOnTap = item => Navigation.Navigate<EcallInfoViewModel>()
            };

            // Tapping asks for location permission. If it is refused, the system settings open so
            // the user can grant it there. If it is granted, the item is removed.
            var authorizeGeolocItem = new CallToActionItem
            {
                Id = 3,
                DisplayTitle = Texts.Home_Cto_AuthorizeGeoloc,
                IsVisibleOnDisabled = true,
                IsVisibleOnIdle = true,
                IsVisibleOnRunning = true,
                RemoveOnTap = false,
                Priority = 50,
                ActionOnTap = async item =>
                {
                    if (await locationService.AskGeolocAuthorization() == false)
                    {
                        locationService.ShowAppSettings();
                    }
                    else
                    {
                        callToActionManager.TryRemove(item.Id);
                    }
                }
            };

            // The phone prompt is added only while no phone is set and the prompt has not yet been
            // shown. ActionOnDisplayed persists that flag, so the item appears once across
            // sessions.
            if (string.IsNullOrWhiteSpace(userSession.User.Phone) && !userSession.EnterPhoneToActivateSubscriptionDisplayed)
            {
                callToActionManager.TryAdd(new CallToActionItem
                {
                    Id = 6,
                    DisplayTitle = Texts.Home_Cto_EnterPhoneToActivateSubscription,
                    IsVisibleOnDisabled = true,
                    IsVisibleOnIdle = true,
                    IsVisibleOnRunning = true,
                    RemoveOnTap = true,
                    Priority = 200,
                    ActionOnTap = item => Navigation.Navigate<MyInfoViewModel>(),
                    ActionOnDisplayed = () =>
                    {
                        userSession.EnterPhoneToActivateSubscriptionDisplayed = true;
                        userSession.SaveSession();
                    }
                });
            }

            var confirmPhoneToActivateSubscriptionItem = new CallToActionItem
            {
                Id = 7,
                DisplayTitle = Texts.Home_Cto_ConfirmPhoneToActivateSubscription,
                IsVisibleOnDisabled = true,
                IsVisibleOnIdle = true,
                IsVisibleOnRunning = true,
                RemoveOnTap = false,
                Priority = 150,
                ActionOnTap = item => Navigation.Navigate<ConfirmSmsCodeViewModel>()
            };


            // Keeps the geolocation item in sync with authorization: it is removed when permission
            // is granted, and added for false or null.
            geolocAuthorizationSubscription = locationService.GeolocAuthorizationChanged.Subscribe(isGeolocAuthorized =>
            {
                if (isGeolocAuthorized == true)
                {
                    callToActionManager.TryRemove(authorizeGeolocItem.Id);
                }
                else
                {
                    callToActionManager.TryAdd(authorizeGeolocItem);
                }
            });


            // Any change in the manager's items re-raises the banner title and visibility
            // bindings.
            callToActionManager.OnChange = () =>
            {
                RaisePropertyChanged(() => CtoTitle);
                RaisePropertyChanged(() => IsCallToActionVisible);
            };

            // Re-evaluated on every session change. The SMS confirmation item needs a valid
            // subscription and an unconfirmed phone. The profile item needs a subscription and an
            // incomplete beneficiary profile. The eCall item shows while eCall is off.
            userSessionChangedSubscription = userSession.UserSessionChanged.Subscribe(us =>
            {
                if (userSession.User.HasValidSubscription && !string.IsNullOrWhiteSpace(userSession.User.Phone) && !userSession.User.IsPhoneConfirmed)
                    callToActionManager.TryAdd(confirmPhoneToActivateSubscriptionItem);
                else
                    callToActionManager.TryRemove(confirmPhoneToActivateSubscriptionItem.Id);

                if (userSession.User.HasValidSubscription && !userSession.User.IsCompleteForBeneficiary)
                    callToActionManager.TryAdd(completeYourProfileItem);
                else
                    callToActionManager.TryRemove(completeYourProfileItem.Id);

                if (!userSession.EnableEcall)
                    callToActionManager.TryAdd(enableEcallItem);
                else
                    callToActionManager.TryRemove(enableEcallItem.Id);
            });

            // Seeds the ride labels with zero distance, time and speed so the view has values
            // before any ride event.
            UpdateRideInfos(0, TimeSpan.FromMinutes(0), 0);
        }

        public override Task Initialize()
        {
            // Only stored here; acted on in ViewAppearingFirstTime, once navigation is possible.
            screenToOpen = Parameter;
            return Task.FromResult(false);
        }

        protected async override void ViewAppearingFirstTime()
        {
            if (screenToOpen == "myInfo")
            {
                await Navigation.Navigate<MyInfoViewModel>();
            }

            // ConfigureAwait(false) means the rest of this method need not resume on the UI
            // thread. Main-thread work further on goes through InvokeOnMainThread.
            await Task.Delay(500).ConfigureAwait(false);

            // Starts the worker service, whose events and state feed everything below; it is
            // stopped again in Dispose.
            workerService = workerServiceFactory.StartService();

            var jalvarexService = workerServiceFactory.JalvarexService;

            // Takes the service's current light mode without writing it back to the device.
            SetJalvarexLightMode(workerServiceFactory.WorkerService.JalvarexLightMode, false);

            var batteryLowItem = new CallToActionItem
            {
                Id = 5,
                DisplayTitle = Texts.Home_Cto_BatteryLow,
                IsVisibleOnDisabled = false,
                IsVisibleOnIdle = true,
                IsVisibleOnRunning = true,
                RemoveOnTap = false,
                Priority = 30
            };


            // Each battery report updates the label and image. A level below 20 adds the
            // low-battery item, and anything else removes it.
            batteryLevelChangeSubscription = jalvarexService.BatteryLevel.Subscribe(level =>
                {
                    UpdateBatteryCharge(level);

                    if (level < 20)
                    {
                        callToActionManager.TryAdd(batteryLowItem);
                    }
                    else
                    {
                        callToActionManager.TryRemove(batteryLowItem.Id);
                    }
                });

            workerService.JalvarexLightModeChanged += WorkerServiceOnJalvarexLightModeChanged;
            workerService.RideChanged += WorkerServiceOnRideChanged;

            // On a connection change the device name is refreshed. On disconnect the battery is
            // reset to unknown so a stale value is not shown.
            jalvarexService.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(jalvarexService.IsJalvarexConnected))
                {
                    RaisePropertyChanged(() => JalvarexName);

                    if (!jalvarexService.IsJalvarexConnected)
                    {
                        UpdateBatteryCharge(-1);
                    }
                }
            };


            // Shown only in running states while the service has no position fix; kept in sync by
            // the PositionFoundChangedMessage subscription below.
            var positionFoundItem = new CallToActionItem
            {
                Id = 4,
                DisplayTitle = Jalvarex.Lib.Resources.Texts.Home_Cto_Geolocating,
                IsVisibleOnDisabled = false,
                IsVisibleOnIdle = false,
                IsVisibleOnRunning = true,
                RemoveOnTap = false,
                Priority = 40
            };

            if (!workerService.PositionFound)
            {
                callToActionManager.TryAdd(positionFoundItem);
            }

            positionFoundChangedMessageSubscription = messenger.Subscribe<WorkerService.PositionFoundChangedMessage>(
                m => { 
                    if (workerService.PositionFound)
                    {
                        callToActionManager.TryRemove(positionFoundItem.Id);
                    }
                    else
                    {
                        callToActionManager.TryAdd(positionFoundItem);
                    }                
                });

            // A null authorization means permission has not been decided yet, so the user is asked
            // once here.
            if (locationService.IsGeolocAuthorized == null)
            {
                await locationService.AskGeolocAuthorization();
            }

            //start state notifications
            workerService.HomeStateChanging += WorkerServiceOnHomeStateChanging;
            // Hooks state changes first, then replays the service's current state as a transition
            // from Unknown, so timers, images and flags match it from the start.
            OnChangeHomeState(HomeState.Unknown, workerService.HomeState);

            try
            {
                // Waits two seconds before enabling the banner. If BackCancel fires (Dispose), the
                // delay throws and the manager stays disabled.
                await Task.Delay(2000, BackCancel.Token);
                callToActionManager.Enabled = true;
                if (callToActionManager.IsVisible(currentHomeState))
                {
                    // Item changes made while the manager was disabled produced no banner update,
                    // so one is raised by hand once it is enabled.
                    callToActionManager.OnChange();
                }
            }
            catch (TaskCanceledException)
            {
                log.Trace("BackCancel on home: cto manager not enabled");
            }

            //display ad if user is not a subscriber, we are in france, and at least 72 have passed since last ad
            if (!userSession.User.HasValidSubscription && RegionInfo.CurrentRegion.Name.ToLowerInvariant().StartsWith("fr"))
            {
                if (userSession.DateLastAdDisplayed < DateTimeOffset.Now.AddHours(-72.0))
                {
                    try
                    {
                        await Task.Delay(2000, BackCancel.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        // Leaving the screen during the wait cancels the ad completely.
                        return;
                    }
                    // The display time is saved before navigating, so the 72-hour window counts
                    // from this showing even if the ad is dismissed at once.
                    userSession.DateLastAdDisplayed = DateTimeOffset.Now;
                    userSession.SaveSession();
                    await Navigation.Navigate<AdViewModel>(PresentationConstants.PresentModalBundle);
                }
            }
        }

        private void StartTimer()
        {
            // Creates a timer only when none is running, so repeated transitions into running
            // states do not stack timers.
            if (timer == null)
            {
                //one sec timer -> refresh last location
                timer = new Timer2(async (_) =>
                {
                    await workerService.RefreshLastLocation();
                }, null, 1000, 1000, true);
            }
        }

        private void StopTimer()
        {
            timer?.Dispose();
            // Cleared so a later StartTimer can create a fresh timer.
            timer = null;
        }

        /// <summary>
        /// Command called when "simulate crash" button is tapped
        /// </summary>
        public ICommand SimulateCrashCommand => MakeCommand(() =>
        {
            // Crash simulation is ignored unless a ride is actively running.
            if (currentHomeState != HomeState.Running) return;
            workerServiceFactory.JalvarexService.SimulateCrash();
        });

        /// <summary>
        /// Command called when the call to action is tapped
        /// </summary>
        public ICommand CtoCommand => MakeCommand(async () =>
        {
            // The manager picks the item for the current state and runs its tap action.
            await callToActionManager.OnTap(currentHomeState);
        });

        /// <summary>
        /// Command called when Start button is tapped
        /// </summary>
        public IMvxCommand StartCommand => MakeCommand(() => workerService.ChangeHomeState(HomeState.Running));

        /// <summary>
        /// Command called when Pause button is tapped
        /// </summary>
        public IMvxCommand PauseResumeCommand => MakeCommand(() => workerService.ChangeHomeState(currentHomeState == HomeState.Paused ? HomeState.Running : HomeState.Paused));

        /// <summary>
        /// Command called when Finish is tapped: pauses the ride if the service allows that
        /// transition, then always opens the run-ended modal.
        /// </summary>
        public IMvxCommand FinishCommand => MakeCommand(() => 
        {
            if (workerService.CanChangeHomeStateTo(HomeState.Paused))
            {
                workerService.ChangeHomeState(HomeState.Paused);
            }
            
            Navigation.Navigate<RunEndedViewModel>(PresentationConstants.PresentModalCrossDissolveBundle);
        });

        /// <summary>
        /// Command called when OpenMenu button is tapped
        /// </summary>
        public ICommand OpenMenuCommand => MakeCommand(() => Navigation.ChangePresentation(PresentationConstants.OpenSidePanelHint));

        /// <summary>
        /// Command called when WarningLight button is tapped
        /// </summary>
        public ICommand WarningLightCommand => MakeCommand(async () =>
        {
            // Turns on Warning and clears DetectBreak, keeping the other bits. For example,
            // On|DetectBreak becomes On|Warning.
            await SetJalvarexLightMode((jalvarexLightMode & ~LightMode.DetectBreak) | LightMode.Warning);
        });

        /// <summary>
        /// Command called when BreakLight button is tapped
        /// </summary>
        public ICommand BreakLightCommand => MakeCommand(async () =>
        {
            // The opposite of WarningLightCommand: clears Warning, sets DetectBreak, and keeps the
            // side-light bit unchanged.
            await SetJalvarexLightMode((jalvarexLightMode & ~LightMode.Warning) | LightMode.DetectBreak);
        });

        /// <summary>
        /// Command called when SideLight button is tapped
        /// </summary>
        public ICommand SideLightCommand => MakeCommand(async () => 
        {
            // Toggles only the On bit. For example, Warning becomes Warning|On, and a second tap
            // returns it to Warning.
            if ((jalvarexLightMode & LightMode.On) == 0)
            {
                await SetJalvarexLightMode(jalvarexLightMode | LightMode.On);
            }
            else
            {
                await SetJalvarexLightMode(jalvarexLightMode & ~LightMode.On);
            }
        });

        public ICommand ToggleLightControlCommand => MakeCommand(() =>
        {
            IsLightControlOn = !isLightControlOn;
        });


        /// <summary>
        /// Applies one home-state transition. Rules that hold for both old and new states run
        /// first, then the derived flags are snapshotted, the stored state is replaced, and only
        /// changed bindings are raised.
        /// </summary>
        private void OnChangeHomeState(HomeState oldState, HomeState newState)
        {
            // Entering Running from Idle or below starts the location timer and, after one second,
            // opens the run-starting modal.
            if (oldState <= HomeState.Idle && newState == HomeState.Running)
            {
                StartTimer();
                try
                {
                    // The continuation runs whether or not the delay was cancelled, so the token
                    // check inside is what stops the modal after the screen is left.
                    Task.Delay(1000, BackCancel.Token)
                        .ContinueWith(t =>
                        {
                            InvokeOnMainThread(() =>
                            {
                                if (!BackCancel.Token.IsCancellationRequested)
                                {
                                    Navigation.Navigate<RunStartingViewModel>(PresentationConstants.PresentModalCrossDissolveBundle);
                                }
                            });
                        });
                }
                catch (TaskCanceledException)
                {
                }
            }
            else if (oldState > HomeState.Idle)
            {
                // When leaving a running state, the timer stops on return to Idle or below or on
                // an accident. Other running transitions, such as into Paused, keep it going.
                if (newState <= HomeState.Idle || newState == HomeState.AccidentDetected)
                {
                    StopTimer();
                }
                else
                {
                    StartTimer();
                }
            }

            if (oldState != HomeState.Disabled && newState == HomeState.Disabled)
            {
                this.StatusImage = "res:images.deviceNok";
                // Unknown leaves the device untouched, because SetJalvarexLightMode skips the
                // device call for that mode.
                SetJalvarexLightMode(LightMode.Unknown);
            }
            else if (oldState == HomeState.Disabled && newState != HomeState.Disabled)
            {
                this.StatusImage = "res:images.deviceOk";
            }

            //ensure the break light is on when exiting the AccidentDetected state
            if (oldState == HomeState.AccidentDetected && newState != HomeState.AccidentDetected &&
                newState >= HomeState.Idle)
            {
                // Leaving an accident into Idle or a later state resets the lights to brake
                // detection, keeping only the side-light bit. For example, Warning|On becomes
                // DetectBreak|On.
                SetJalvarexLightMode(LightMode.DetectBreak | (jalvarexLightMode & LightMode.On));
            }


            // Snapshot taken before currentHomeState changes, so each binding below is raised only
            // if its value really changed.
            var oldRunning = IsStateRunning;
            var oldIdle = IsStateIdle;
            var oldDisabled = IsStateDisabled;
            var oldPause = PauseTitle;
            var oldLightControl = IsLightControlVisible;

            InvokeOnMainThread(() => CurrentHomeStateChanging?.Invoke(this, new HomeStateEventArgs{OldState = oldState, NewState = newState}));

            currentHomeState = newState;

            // The call-to-action selection depends on the state, so the banner is refreshed for
            // the new state.
            callToActionManager.OnChange();

            if (oldRunning != IsStateRunning) RaisePropertyChanged(() => IsStateRunning);
            if (oldIdle != IsStateIdle) RaisePropertyChanged(() => IsStateIdle);
            if (oldDisabled != IsStateDisabled) RaisePropertyChanged(() => IsStateDisabled);
            if (oldPause != PauseTitle) InvokeOnMainThread(() => RaisePropertyChanged(() => PauseTitle));
            if (oldLightControl != IsLightControlVisible) RaisePropertyChanged(() => IsLightControlVisible);

            if (newState == HomeState.AccidentDetected)
            {
                Navigation.Navigate<AccidentViewModel>(PresentationConstants.PresentModalCrossDissolveBundle);
            }
        }

        private void UpdateBatteryCharge(int percent)
        {
            // A negative value means unknown: the label shows "---" and the bar is drawn full,
            // using 100.
            if (percent < 0)
            {
                jalvarexBatteryChargePercent = 100;
                this.JalvarexBatteryCharge = "---";
                return;
            }

            // Values above 100 are clamped. For example, 120 shows "100%" with a full bar.
            if (percent > 100)
                percent = 100;

            jalvarexBatteryChargePercent = percent;

            this.JalvarexBatteryCharge = $"{percent}%";
        }

        private void WorkerServiceOnRideChanged(object o, RideChangedEventArgs args)
        {
            UpdateRideInfos(args.DistanceMeters, args.Duration, args.SpeedMeterPerSecond);
        }

        private void UpdateRideInfos(long distanceMeters, TimeSpan duration, float speedMeterPerSecond)
        {
            // Formatting of all three figures is delegated to UiRideHelpers; this method only
            // assigns the results.
            var (distanceStr, speedStr, timeStr) = UiRideHelpers.ConvertRideInfos(distanceMeters, duration, speedMeterPerSecond);

            RideDistance = distanceStr;
            RideSpeed = speedStr;
            RideTime = timeStr;
        }

        private async void WorkerServiceOnJalvarexLightModeChanged(object o, EventArgs eventArgs)
        {
            // Mirrors a mode changed by the service without sending it back to the device.
            await SetJalvarexLightMode(workerService.JalvarexLightMode, false);
        }

        private void WorkerServiceOnHomeStateChanging(object o, HomeStateEventArgs homeStateEventArgs)
        {
            OnChangeHomeState(homeStateEventArgs.OldState, homeStateEventArgs.NewState);
        }

        public override async Task<bool> OnWillBack()
        {
            // Leaving is allowed at once when no ride runs. Otherwise the user must confirm
            // stopping the trip and quitting.
            return !IsStateRunning || await Mvx.Resolve<IUserInteraction>().Confirm(Texts.Home_ConfirmStopTripAndQuitApp, null, Texts.OK, Texts.Cancel);
        }

        public override Task<bool> OnBack()
        {
            log.Trace("HomeViewModel OnBack received");
            // Disposes before the base back handling, once only thanks to isDisposed.
            if (!isDisposed)
            {
                log.Trace("Disposing HomeViewModel in OnBack");
                Dispose();
            }
            return base.OnBack();
        }

        public void Dispose()
        {
            log.Trace("Disposing HomeViewModel");
            if (!isDisposed)
            {
                isDisposed = true;
                // Cancelling first stops pending delays: the banner enable, the ad wait and the
                // run-starting navigation check this token.
                BackCancel.Cancel();

                geolocAuthorizationSubscription?.Dispose();
                batteryLevelChangeSubscription?.Dispose();
                userSessionChangedSubscription?.Dispose();

                positionFoundChangedMessageSubscription?.Dispose();

                // workerService stays null if the view never appeared, so handlers are detached
                // only when it exists.
                if (workerService != null)
                {
                    workerService.JalvarexLightModeChanged -= WorkerServiceOnJalvarexLightModeChanged;
                    workerService.HomeStateChanging -= WorkerServiceOnHomeStateChanging;
                    workerService.RideChanged -= WorkerServiceOnRideChanged;
                }
                StopTimer();
                // Stops the service started in ViewAppearingFirstTime.
                workerServiceFactory.StopService();
            }
        }
    }

    public class BleDeviceViewModel : BaseViewModel
    {
        internal BlePeripheralConnection PeripheralConnection { get; set; }

        /// <summary>
        /// Indexed by the numeric value of BleDeviceItemStyle, so the entries must keep the enum
        /// order shown in the trailing comments.
        /// </summary>
        static readonly string[] Pictos =
        {
            "res:images.deviceOk",//BleDeviceItemStyle.Connected
            "res:images.deviceNok",//BleDeviceItemStyle.DisConnected
            "",//BleDeviceItemStyle.Connecting
            "",//BleDeviceItemStyle.Disconnecting
            "res:images.deviceNok",//BleDeviceItemStyle.VisibleConnectable
            "",//BleDeviceItemStyle.VisibleNonConnectable)
        };

        /// <summary>
        /// Reads through PeripheralConnection, which must be set before Name is bound.
        /// </summary>
        public string Name => PeripheralConnection.Peripheral.Name;
        public string Image => Pictos[(int) Style];
        public BleDeviceItemStyle Style { get; set; }
        /// <summary>
        /// Any style other than the two "visible" scan styles counts as paired, including
        /// Connecting and Disconnecting.
        /// </summary>
        public bool IsPaired => Style != BleDeviceItemStyle.VisibleConnectable && Style != BleDeviceItemStyle.VisibleNonConnectable;

        public BleDeviceViewModel() : base(false)
        {
        }
    }
}
