/*
 * Adds a messenger helper that publishes a request to resume the last trip. The payload carries
 * the Resume flag.
 */
using MvvmCross.Plugin.Messenger;

namespace Jalvarex.ViewModels.Home
{
    public class ResumeLastTripMessageData
    {
        public bool Resume { get; set; }
    }

    public static class MvxMessengerExtensions {
        public static void PublishResumeLastTrip(this IMvxMessenger messenger, object sender, bool resume = true)
        {
            // Resume defaults to true, so callers pass false only to decline.
            messenger.Publish(new MvxMessage<ResumeLastTripMessageData>(sender, new ResumeLastTripMessageData
            {
                Resume = resume
            }));
        }
    }
}
