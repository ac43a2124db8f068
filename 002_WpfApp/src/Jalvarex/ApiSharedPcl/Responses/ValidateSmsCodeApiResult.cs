/*
 * API result telling whether an SMS code was valid or had expired.
 */
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ApiSharedPcl.Responses
{
    public class ValidateSmsCodeApiResult : ApiResult
    {
        public bool IsCodeExpired { get; set; }

        public bool IsCodeValid { get; set; }
    }
}
