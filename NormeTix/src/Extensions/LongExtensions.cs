/*
 * Converts stored millisecond timestamps through TimeUtility and shifts nullable ones by whole
 * days.
 */
using System;
using NormeTix.Extras;

namespace NormeTix.Extensions
{
    /// <summary>
    /// Stored dates (milliseconds since 1970-01-01) back to UTC dates.
    /// </summary>
    public static class LongExtensions
    {
        public static DateTime AsUnixTime(this long millis)
        {
            return TimeUtility.DateFromUnixTime(millis);
        }

        public static DateTime? AsUnixTime(this long? millis)
        {
            return TimeUtility.DateFromUnixTime(millis);
        }

        public static long? AddDays(this long? millis, int days)
        {
            // Lifted nullable arithmetic keeps a null input null.
            return millis + days * TimeUtility.MillisecondsPerDay;
        }
    }
}
