/*
 * Extension methods that turn a Java date, or a count of milliseconds since the Unix epoch, into a
 * UTC DateTimeOffset.
 */
using System;
using Java.Lang;

namespace Jalvarex.Droid.Lib.Services
{
    public static class AndroidExtensions
    {
        /// <summary>
        /// Both conversions add milliseconds to this fixed UTC start, so 1000 becomes 1970-01-01
        /// 00:00:01 +00:00.
        /// </summary>
        static DateTimeOffset epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTimeOffset ToDateTimeOffset(this Java.Util.Date date)
        {
            return epoch.AddMilliseconds(date.Time);
        }

        public static DateTimeOffset ToDateTimeOffset(this long milliseconds)
        {
            return epoch.AddMilliseconds(milliseconds);
        }
    }
}
