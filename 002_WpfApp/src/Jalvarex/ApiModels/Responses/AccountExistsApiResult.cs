/*
 * API result adding whether the email was invalid and whether an account exists.
 */
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ApiModels.Responses
{
    public class AccountExistsApiResult : ApiResult
    {
        public bool IsEmailInvalid { get; set; }

        public bool AccountExists { get; set; }

    }
}
