using System;
using NormeTix.Extras;

namespace NormeTix.Extensions
{
    /// <summary>
    /// Dates as stored: milliseconds since 1970-01-01, taken from the date as it stands.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static long ToLong(this DateTime date)
        {
            return TimeUtility.UnixTimeFromDate(date);
        }

        public static long? ToLong(this DateTime? date)
        {
            return TimeUtility.UnixTimeFromDate(date);
        }
    }
}
