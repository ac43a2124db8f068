/*
 * Carries the email of the test user to delete.
 */
namespace Jalvarex.ApiModels.Requests
{
    public class DeleteTestUserReq
    {
        public string Email { get; set; }
    }
}
