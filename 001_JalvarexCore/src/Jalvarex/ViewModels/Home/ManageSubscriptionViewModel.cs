/*
 * Shows the user's subscription status as text built from a resource template, and opens the
 * subscriptions web page. The text is first built from the cached session user. Initialize then
 * refreshes the user from the API in the background and, on success, saves the session and
 * rebuilds the text.
 */
using System.Windows.Input;
using Jalvarex.ApiModels.Entities;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Services;
using Jalvarex.Lib.Resources;
using Jalvarex.ViewModels.Common;

namespace Jalvarex.ViewModels.Home
{

    public sealed class ManageSubscriptionViewModel : BaseViewModel
    {

        private readonly ApiClient apiClient;
        private readonly UserSession userSession;
        private string bodyText;


        public string BodyText
        {
            get => bodyText;
            set => SetProperty(ref bodyText, value);
        }

        public ManageSubscriptionViewModel(UserSession userSession, ApiClient apiClient) : base(true)
        {
            this.apiClient = apiClient;
            this.userSession = userSession;

            // Assigned through the field, so no change notification is raised during construction.
            bodyText = GenerateText(userSession.User);

        }

        public override System.Threading.Tasks.Task Initialize()
        {
            // The refresh is started without being awaited, so Initialize returns at once and
            // BodyText updates later; if the refresh fails, the cached text stays.
            System.Threading.Tasks.Task.Run(async () =>
            {
                var result = await apiClient.RefreshUser(BackCancel.Token);
                if (result.IsSuccess)
                {
                    userSession.User = result.User;
                    userSession.SaveSession();
                    BodyText = GenerateText(userSession.User);
                }
            });

            return System.Threading.Tasks.Task.FromResult(true);
        }

        private static string GenerateText(UserInfo user)
        {
            // The resource template is chosen by whether the user has a subscription; only the
            // subscribed template gets its placeholders filled.
            var hasSubscription = user.Subscription != null;
            string text = hasSubscription ? Texts.ManageSubscription_BodySubscribed : Texts.ManageSubscription_BodyNotSubscribed;

            if (hasSubscription)
            {
                var dateStart = user.Subscription.DateStart;
                var dateEnd = user.Subscription.DateEnd;

                // Both placeholders get the date in the current culture's long date pattern,
                // lowercased.
                text = text
                    .Replace("{startDate}", $"{dateStart:D}".ToLower())
                    .Replace("{endDate}", $"{dateEnd:D}".ToLower());
            }

            return text;
        }


        public ICommand OpenSubscriptionsCommand => MakeCommand(async () =>
        {
            await Navigation.Navigate<InternalWebViewModel, InternalWebViewModelParams>(new InternalWebViewModelParams()
            {
                Url = apiClient.UrlSubscriptions
            });
        });

    }
}
