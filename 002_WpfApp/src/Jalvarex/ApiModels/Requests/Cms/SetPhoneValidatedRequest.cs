/*
 * Carries an account email and whether its phone is marked validated.
 */
namespace Jalvarex.ApiModels.Requests.Cms
{
    public class SetPhoneValidatedRequest
    {
        public string Email { get; set; }

        public bool IsValidated { get; set; }
    }
}
