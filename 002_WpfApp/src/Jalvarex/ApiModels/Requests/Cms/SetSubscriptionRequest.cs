using System;
using Jalvarex.ApiModels.Entities;

namespace Jalvarex.ApiModels.Requests.Cms
{
    /// <summary>
    /// Both dates are nullable, so either bound may be sent as null.
    /// </summary>
    public class SetSubscriptionRequest
    {
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public string Email { get; set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public DateTimeOffset? DateBegin { get; set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public DateTimeOffset? DateEnd { get; set; }
    }
}
