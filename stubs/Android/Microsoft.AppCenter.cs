// Stand-in for Microsoft AppCenter (Microsoft.AppCenter, .Crashes, .Distribute): no service to report to; started, it does nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
        }
    }
}

namespace Microsoft.AppCenter.Distribute
{
    public class Distribute
    {
    }
}
