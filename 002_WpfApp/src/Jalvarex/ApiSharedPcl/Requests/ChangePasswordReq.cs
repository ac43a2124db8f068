/*
 * Holds the current and the new password for a password change.
 */
namespace Jalvarex.ApiSharedPcl.Requests
{
    public class ChangePasswordReq
    {
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
