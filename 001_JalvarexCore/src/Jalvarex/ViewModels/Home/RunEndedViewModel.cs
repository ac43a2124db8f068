/*
 * Shows the distance, duration and speed of a finished ride, updated from the shared
 * WorkerService's RideChanged event. The constructor subscribes to that event and then calls
 * RefreshRideInfo, so current values arrive through the same handler. Both commands publish a
 * resume-last-trip message, the cancel one with an extra true flag, then unsubscribe and close the
 * view.
 */
using System;
using Jalvarex.Lib;
using Jalvarex.Lib.Models.Infra;
using Jalvarex.Lib.Services;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;

namespace Jalvarex.ViewModels.Home
{
    public sealed  class RunEndedViewModel : BaseViewModel, IDisposable
    {
        private readonly IMvxMessenger messenger;
        private readonly WorkerService workerService;
        private RichString rideSpeed;
        public RichString RideSpeed { get => rideSpeed; set => SetProperty(ref rideSpeed, value); }
        private RichString rideTime;
        public RichString RideTime { get => rideTime; set => SetProperty(ref rideTime, value); }
        private RichString rideDistance;
        public RichString RideDistance { get => rideDistance; set => SetProperty(ref rideDistance, value); }
        
        public RunEndedViewModel(IMvxMessenger messenger, WorkerServiceFactory workerServiceFactory) : base(true)
        {
            this.messenger = messenger;
            this.workerService = workerServiceFactory.WorkerService;
            this.workerService.RideChanged += this.WorkerServiceOnRideChanged;
            this.workerService.RefreshRideInfo();
        }

        private void WorkerServiceOnRideChanged(object o, RideChangedEventArgs args)
        {
            UpdateRideInfos(args.DistanceMeters, args.Duration, args.SpeedMeterPerSecond);
        }

        private void UpdateRideInfos(long distanceMeters, TimeSpan duration, float speedMeterPerSecond)
        {
            // ConvertRideInfos returns its tuple in the order distance, speed, time, which differs
            // from the argument order.
            var values = UiRideHelpers.ConvertRideInfos(distanceMeters, duration, speedMeterPerSecond);
            this.RideDistance = values.Item1;
            this.RideSpeed = values.Item2;
            this.RideTime = values.Item3;
        }
        
        public IMvxCommand CloseCommand => MakeCommand(async () =>
        {
            this.messenger.PublishResumeLastTrip(this);
            await Close();
        });
        
        public IMvxCommand CancelCommand => MakeCommand(async () =>
        {
            this.messenger.PublishResumeLastTrip(this, true);
            await Close();
        });

        private async System.Threading.Tasks.Task Close()
        {
            // Unsubscribing before closing stops ride updates from reaching a closed view;
            // removing the handler again in Dispose does nothing, because removing an absent
            // handler is a no-op.
            this.workerService.RideChanged -= this.WorkerServiceOnRideChanged;
            await this.Navigation.Close(this);
        }

        public void Dispose()
        {
            this.workerService.RideChanged -= this.WorkerServiceOnRideChanged;
        }
    }
}
