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

        public static DateTime ToDateTimeToday(this TimeSpan time)
        {
            return DateTime.Today + time;
        }

        /// <summary>
        /// The time of day on the given date; null when there is no date.
        /// </summary>
        public static DateTime? MergeIntoDateTime(this TimeSpan time, DateTime? date)
        {
            return date?.Date + time;
        }
    }
}
