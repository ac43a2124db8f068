/*
 * API result telling whether the phone is already confirmed and when the new code expires.
 */
using System;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ApiSharedPcl.Responses
{
    public class ResendSmsCodeApiResult : ApiResult
    {
        public bool IsAlreadyConfirmed { get; set; }
        public DateTimeOffset? DatePhoneValidationExpires { get; set; }
    }
}
