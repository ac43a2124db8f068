/*
 * Starts App Center crash reporting and in-app distribution when the service is built, then
 * forwards handled exceptions to crash reporting.
 */
using System;
using System.Collections.Generic;
using Jalvarex.Lib.Services;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Distribute;

namespace Jalvarex.Droid.Lib.Services
{
    class AzureMobileCenterService : IAzureMobileCenterService
    {
        public AzureMobileCenterService()
        {
            // Both the Crashes and Distribute modules start as soon as the service is constructed,
            // so creating it once is enough.
            AppCenter.Start("<appcenter-app-secret>", typeof(Crashes), typeof(Distribute));
        }

        public void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            // Properties default to null, so a caller may report an exception without extra
            // key/value data.
            Crashes.TrackError(exception, properties);
        }
    }
}
