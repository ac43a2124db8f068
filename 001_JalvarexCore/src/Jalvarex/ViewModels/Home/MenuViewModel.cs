/*
 * Backs the side menu. It exposes the user's photo, the app version and whether the connected
 * device can be shut down. Its commands navigate to other screens, log out or request a device
 * shutdown. Two messenger subscriptions keep PhotoUrl and CanShutdownDevice current.
 */
using System.Windows.Input;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Valvonix.Services;
using Valvonix.Toolbox.Services;

namespace Jalvarex.ViewModels.Home
{
    public class MenuViewModel : BaseViewModel
    {

        private readonly UserSession userSession;
        private readonly IMvxMessenger messenger;
        /// <summary>
        /// The tokens are kept in fields because MvvmCross messenger subscriptions are held weakly
        /// by default and stop once their token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken userSessionChangedSubscription;
        private readonly MvxSubscriptionToken deviceConnectionStateChangedSubscription;

        /// <summary>
        /// Read straight from the session on each access; the session-changed message only raises
        /// the change notification.
        /// </summary>
        public string PhotoUrl => userSession.Photo;

        public string Version { get; }

        public bool CanShutdownDevice { get; private set; }

        public MenuViewModel(IHardwareInfo hwInfo, UserSession userSession, IMvxMessenger messenger, IRemoteLogService remoteLogService, WorkerServiceFactory workerServiceFactory) : base(true)
        {
            this.userSession = userSession;
            this.messenger = messenger;

            userSessionChangedSubscription = messenger.Subscribe<MvxMessage<UserSessionChangedMessageData>>(_ =>
            {
                RaisePropertyChanged(nameof(PhotoUrl));
            });

            // Starts from the service's current state, or false when there is no service, and then
            // follows DeviceConnectionStateChanged messages on the main thread.
            CanShutdownDevice = workerServiceFactory.JalvarexService?.IsJalvarexConnected ?? false;
            deviceConnectionStateChangedSubscription = messenger.SubscribeOnMainThread<MvxMessage<DeviceConnectionStateChanged>>(message => {
                CanShutdownDevice = message.Data.IsConnected;
                RaisePropertyChanged(nameof(CanShutdownDevice));
                // Re-evaluates ShutdownDeviceCommand's can-execute check so that its enabled state
                // follows CanShutdownDevice.
                NotifyCanExecuteChanged(nameof(ShutdownDeviceCommand));
            });

            var isIot = "";
            // The version string is the app version, then '#' and the build number, with a
            // trailing 'logging' marker while remote logging is active.
            if (remoteLogService.IsLogging)
                Version = $"{hwInfo.AppVersion} #{hwInfo.AppBuildVersion} {isIot} logging";
            else
                Version = $"{hwInfo.AppVersion} #{hwInfo.AppBuildVersion} {isIot}";
        }

        public ICommand CloseCommand => MakeCommand(() =>
            Navigation.ChangePresentation(PresentationConstants.CloseSidePanelHint)
        );

        public ICommand LogoutCommand => MakeCommand(() => userSession.ClearSession());

        public ICommand InfoCommand => MakeCommand(async () =>
        {
            // Each navigation command passes CloseSidePanelBundle along with its target view
            // model.
            await Navigation.Navigate<MyInfoViewModel>(PresentationConstants.CloseSidePanelBundle);
        });

        public ICommand EmergencyContactsCommand => MakeCommand(async () =>
        {
            await Navigation.Navigate<ContactListViewModel>(PresentationConstants.CloseSidePanelBundle);
        });

        public ICommand SettingsCommand => MakeCommand(async () =>
        {
            await Navigation.Navigate<SettingsViewModel>(PresentationConstants.CloseSidePanelBundle);
        });

        public ICommand MySubscriptionCommand => MakeCommand(async () =>
        {
            await Navigation.Navigate<ManageSubscriptionViewModel>(PresentationConstants.CloseSidePanelBundle);
        });

        public ICommand Settings2Command => MakeCommand(async () =>
        {
            await Navigation.Navigate<Settings2ViewModel>(PresentationConstants.CloseSidePanelBundle);
        });

        public ICommand DevicesCommand => MakeCommand(async () =>
        {
            await Navigation.Navigate<ManageJalvarexViewModel>(PresentationConstants.CloseSidePanelBundle);
        });

        /// <summary>
        /// Publishes a shutdown request for whichever subscriber handles it, then closes the side
        /// panel; the command can execute only while CanShutdownDevice is true.
        /// </summary>
        public IMvxAsyncCommand ShutdownDeviceCommand => MakeCommand(() =>
            {
                messenger.Publish(new MvxMessage<DeviceShutdownRequest>(this, new DeviceShutdownRequest()));
                Navigation.ChangePresentation(PresentationConstants.CloseSidePanelHint);
            },
            () => CanShutdownDevice
        );
    }
}
