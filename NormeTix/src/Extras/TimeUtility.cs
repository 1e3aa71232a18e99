/*
 * Converts between DateTime values and milliseconds since the Unix epoch, and provides
 * current-time readings and millisecond unit constants. It also renders durations as text, either
 * as one unit rounded down or as several adjacent units. The conversions always count from a UTC
 * epoch and ignore the Kind of the DateTime passed in, so local and UTC readings differ only by
 * how callers produce them. The text helpers first make the span positive, then divide it by the
 * unit constants, with GetTimeSpanStringPart shared by every unit of the multi-unit form.
 */
using System;

namespace NormeTix.Extras
{
    public static class TimeUtility
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long UnixTime { get => Convert.ToInt64((DateTime.UtcNow - epoch).TotalMilliseconds); }
        /// <summary>
        /// Treats the local wall-clock time as if it were UTC, so this differs from UnixTime by the
        /// local offset. ResponseUtility compares stored dates against this reading.
        /// </summary>
        public static long UnixTimeLocal { get => Convert.ToInt64((DateTime.Now - epoch).TotalMilliseconds); }

        public static long MillisecondsPerMinute = 60000;
        public static long MillisecondsPerHour = 1000 * 60 * 60;
        /// <summary>
        /// 24 × 3,600,000 = 86,400,000 ms.
        /// </summary>
        public static long MillisecondsPerDay = MillisecondsPerHour * 24;

        public static DateTime? DateFromUnixTime(long? millis)
        {
            if (millis != null)
            {
                // The result has DateTimeKind.Utc because the epoch it is added to is UTC.
                return epoch.AddMilliseconds(millis.Value);
            }

            return null;
        }

        public static DateTime DateFromUnixTime(long millis)
        {
            return epoch.AddMilliseconds(millis);
        }

        public static DateTime? LocalDateFromUTCUnixTime(long? millis)
        {
            if (millis == null)
            {
                return null;
            }

            var utcDate = TimeUtility.DateFromUnixTime(millis);
            return TimeZoneInfo.ConvertTimeFromUtc(utcDate.Value, TimeZoneInfo.Local);
        }

        public static DateTime? UTCDateFromLocalUnixTime(long? millis)
        {
            if (millis == null)
            {
                return null;
            }

            var localDate = TimeUtility.DateFromUnixTime(millis);
            // The value is marked Unspecified first, because ConvertTimeToUtc rejects a UTC-kind
            // value whose source zone is not UTC.
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(localDate.Value, DateTimeKind.Unspecified), TimeZoneInfo.Local);
        }

        public static long GetLocalTime()
        {
            // Uses the offset in force right now, so a daylight-saving change moves this reading
            // by an hour.
            return UnixTime + Convert.ToInt64(TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMilliseconds);
        }

        /// <summary>
        /// Picks the largest unit that fits and rounds down. For example, 5,400,000 ms (90 minutes)
        /// gives "1 hour", and 30 seconds gives "0 minutes".
        /// </summary>
        public static string GetTimeSpanStringSingleUnit(long timeSpan, bool abbreviated = false)
        {
            timeSpan = Math.Abs(timeSpan);

            long? time = null;
            string timeSpanIdentifier = null;

            if (Math.Abs(timeSpan) < MillisecondsPerHour)
            {
                time = timeSpan / MillisecondsPerMinute;
                timeSpanIdentifier = abbreviated ? "MIN" : "minute";
            }
            else if (Math.Abs(timeSpan) < MillisecondsPerDay)
            {
                time = timeSpan / MillisecondsPerHour;
                timeSpanIdentifier = abbreviated ? "HR" : "hour";
            }
            else
            {
                time = timeSpan / MillisecondsPerDay;
                timeSpanIdentifier = abbreviated ? "DAY" : "day";
            }

            // Any value other than 1, including 0, takes the plural, such as "0 minutes" or "3
            // HRS".
            if (time != 1)
            {
                timeSpanIdentifier += abbreviated ? "S" : "s";
            }

            return string.Format("{0} {1}", time, timeSpanIdentifier);
        }

        internal static long? UnixTimeFromDate(DateTime? date)
        {
            if (date != null)
            {
                return Convert.ToInt64((date.Value - epoch).TotalMilliseconds);
            }

            return null;
        }

        internal static long UnixTimeFromDate(DateTime date)
        {
            return Convert.ToInt64((date - epoch).TotalMilliseconds);
        }

        public enum TimeSpanStringAccuracy
        {
            Day,
            Hour,
            Minute,
            Second
        }

        /// <summary>
        /// Lists up to maxNumberOfUnits adjacent units, starting from the largest non-zero unit
        /// that maxAccuracy allows. For example, 90,000,000 ms (25 hours) gives "1 day 1 hour" with
        /// Second accuracy but "25 hours" with Hour accuracy, because skipped days leave the full
        /// span for the hours. A nonzero span under one second gives an empty string.
        /// </summary>
        public static string GetTimeSpanString(long timeSpan, TimeSpanStringAccuracy maxAccuracy, int maxNumberOfUnits = 2)
        {
            int numberOfUnitsAdded = 0;
            maxNumberOfUnits = maxNumberOfUnits < 1 ? 1 : maxNumberOfUnits;

            if (timeSpan == 0)
            {
                return "0 seconds";
            }

            timeSpan = Math.Abs(timeSpan);

            var daysString = GetTimeSpanStringPart(timeSpan, maxAccuracy, TimeSpanStringAccuracy.Day, MillisecondsPerDay, "day");

            if (daysString != null)
            {
                numberOfUnitsAdded++;

                // Only the remainder goes on to the smaller units; when days are not shown, the
                // whole span carries down to them.
                timeSpan = timeSpan % MillisecondsPerDay;
            }

            string hoursString = null;

            if (numberOfUnitsAdded < maxNumberOfUnits)
            {
                hoursString = GetTimeSpanStringPart(timeSpan, maxAccuracy, TimeSpanStringAccuracy.Hour, MillisecondsPerHour, "hour");

                // Once a unit has been shown, a zero unit after it still uses up a slot. So 1 day
                // and 1 minute with two slots gives "1 day", because the empty hours take the
                // second slot.
                if (hoursString != null || numberOfUnitsAdded > 0)
                {
                    numberOfUnitsAdded++;

                    timeSpan = timeSpan % MillisecondsPerHour;
                }
            }

            string minutesString = null;

            if (numberOfUnitsAdded < maxNumberOfUnits)
            {
                minutesString = GetTimeSpanStringPart(timeSpan, maxAccuracy, TimeSpanStringAccuracy.Minute, MillisecondsPerMinute, "minute");

                if (minutesString != null || numberOfUnitsAdded > 0)
                {
                    numberOfUnitsAdded++;

                    timeSpan = timeSpan % MillisecondsPerMinute;
                }
            }

            string secondsString = null;

            if (numberOfUnitsAdded < maxNumberOfUnits)
            {
                secondsString = GetTimeSpanStringPart(timeSpan, maxAccuracy, TimeSpanStringAccuracy.Second, 1000, "second");

                if (secondsString != null || numberOfUnitsAdded > 0)
                {
                    numberOfUnitsAdded++;
                }
            }

            return (daysString + (daysString != null ? " " : "") +
                    hoursString + (hoursString != null ? " " : "") +
                    minutesString + (minutesString != null ? " " : "") +
                    secondsString).TrimEnd(' ');
        }

        private static string GetTimeSpanStringPart(long timeSpan, TimeSpanStringAccuracy maxAccuracy, TimeSpanStringAccuracy accuracy, long timeSpanMultiplier, string timeSpanIdentifier)
        {
            // The enum runs from Day = 0 to Second = 3, so maxAccuracy names the largest unit
            // allowed: Hour permits hours, minutes and seconds but not days.
            if (maxAccuracy <= accuracy)
            {
                var timeSpanUnits = timeSpan / timeSpanMultiplier;

                if (timeSpanUnits > 0)
                {
                    return string.Format("{0} {1}{2}", timeSpanUnits, timeSpanIdentifier, timeSpanUnits == 1 ? "" : "s");
                }
            }

            return null;
        }
    }
}
