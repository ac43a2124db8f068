/*
 * Carries the email of the account whose subscription is cancelled.
 */
namespace Jalvarex.ApiModels.Requests.Cms
{
    public class CancelSubscriptionRequest
    {
        public string Email { get; set; }
    }
}
